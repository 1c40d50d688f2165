/*
 * Measures download speed against one endpoint in the background and exposes progress as public
 * properties for JSON polling. Start runs the test on a thread-pool task. Each step posts to the
 * download path asking for one package size, reads the reply in 1 KB chunks, and updates latest,
 * peak, bottom and average speed plus a percentage. A package read in under ten seconds moves on
 * to the next larger size with fresh stats. The test completes after the largest package, after a
 * package taking ten seconds or more, or when twenty seconds pass within one package. Any
 * exception marks it failed.
 */
namespace QuareLia.SpeedCheck.Models
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;

    public class ConnectionTester
    {
        const string DownloadUrl = "/testing-download-data";
        const string UploadUrl = "/testing-upload-data";
        const string PingUrl = "/testing-ping-data";

        /// <summary>
        /// These limits are in seconds per package. Reading stops past MaxTestSecond, and a package
        /// that takes at least MinTestSecond ends the test instead of trying a bigger one.
        /// </summary>
        const double MaxTestSecond = 20;
        const double MinTestSecond = 10;
        const int BufferSize = 1024;

        public string Id { get; set; }

        public ConnectionTesterOperation Operation { get; private set; }

        public long Package { get; private set; }

        public string Status { get; private set; }

        public double Latest { get; private set; }

        public double Peak { get; private set; }

        public double Bottom { get; private set; }

        public double Average { get; private set; }

        public int DataCount { get; private set; }

        /// <summary>
        /// This is 0 to 100, the larger of the share of bytes read and the share of MaxTestSecond
        /// elapsed.
        /// </summary>
        public long Percentage { get; private set; }

        public DateTime StartTime { get; private set; }

        /// <summary>
        /// This is the time from StartTime to the last speed sample, and it restarts with each
        /// package.
        /// </summary>
        public TimeSpan TestTime { get; private set; }

        public bool Completed { get; private set; }

        public bool Succeed { get; private set; }

        public string ErrorMessage { get; private set; }

        string Host { get; set; }

        int Port { get; set; }

        public ConnectionTester(string host, int port)
        {
            this.Host = host;
            this.Port = port;
            // A fresh GUID string is used as the key for status polling.
            this.Id = Guid.NewGuid().ToString();
        }

        public void Start(ConnectionTesterOperation operation)
        {
            // Operation is set before the task is queued, so the switch always sees it. Start
            // returns at once.
            this.Operation = operation;
            Task.Run(() =>
            {
                switch (this.Operation)
                {
                    case ConnectionTesterOperation.Download:
                        this.TestDownload();
                        break;
                }
            });
        }

        /// <summary>
        /// Any exception, from starting the first package or inside a response callback (see
        /// FailOnError), ends the test as failed and keeps its message for the status endpoint.
        /// </summary>
        void TestDownload()
        {
            try
            {
                this.TestDownloadPackage(0);
            }
            catch (Exception ex)
            {
                this.SetFailed(ex);
            }
        }

        /// <summary>
        /// Unhandled, an exception in a response callback would end the whole process.
        /// </summary>
        AsyncCallback FailOnError(AsyncCallback callback)
        {
            return result =>
            {
                try
                {
                    callback(result);
                }
                catch (Exception ex)
                {
                    this.SetFailed(ex);
                }
            };
        }

        void TestDownloadPackage(int index)
        {
            // Past the largest size there is nothing left to request.
            if (index >= Packages.Length)
                return;

            var url = this.GetTestUri(DownloadUrl).AbsoluteUri;
            this.Package = Packages[index];
            // For example, index 1 asks for dataLength=512000.
            url += "?dataLength=" + this.Package;

            // Each package starts with zeroed speed figures and its own StartTime, so the stats
            // describe only the current package.
            this.ResetStats();
            this.StartTime = DateTime.UtcNow;
            this.TestTime = new TimeSpan(0);
            var request = WebRequest.CreateHttp(url);
            request.Method = "POST";
            // A zero ContentLength lets the POST get its response without any request body being
            // written.
            request.ContentLength = 0;
            request.BeginGetResponse(this.FailOnError(
                result =>
                {
                    // The time until the response arrives becomes the first sample point, so the
                    // first read's speed is measured from there.
                    this.TestTime = DateTime.UtcNow - this.StartTime;

                    var response = request.EndGetResponse(result);
                    var len = response.ContentLength;
                    // An unknown (-1) or zero length falls back to the requested size, giving the
                    // loop and dataPercent a nonzero target.
                    if (len == 0 || len == -1) len = this.Package;
                    using (var stream = response.GetResponseStream())
                    {
                        long total = 0;
                        // Bytes read up to the last sample; reads within one clock tick are timed
                        // together with the next read that the clock can tell apart.
                        long sampled = 0;
                        int count = 0;
                        var data = new byte[BufferSize];
                        this.Status = "TestStatus_Download";
                        do
                        {
                            count = stream.Read(data, 0, BufferSize);
                            total += count;
                            var curTime = DateTime.UtcNow - this.StartTime;
                            // This branch runs only when the response time rounded to zero. The
                            // first read then just sets the sample point.
                            if (this.TestTime.TotalMilliseconds == 0)
                            {
                                this.TestTime = curTime;
                                sampled = total;
                                continue;
                            }
                            var span = curTime - this.TestTime;
                            if (span.Ticks == 0) continue;
                            this.TestTime = curTime;

                            // Speed is bytes per second since the last sample, e.g. 1024 bytes over
                            // 0.002 s gives 512000.
                            var speed = (total - sampled) / span.TotalSeconds;
                            sampled = total;
                            this.Latest = speed;
                            this.Peak = Math.Max(speed, this.Peak);
                            // Zero means no bottom yet, so Bottom keeps the lowest positive speed.
                            // For example, speeds 300 then 200 leave 200.
                            if (speed > 0)
                                this.Bottom = this.Bottom > 0 ? Math.Min(speed, this.Bottom) : speed;
                            // This is a running mean. With Average 100 over 2 samples and a new
                            // 400, it gives (200 + 400) / 3 = 200.
                            this.Average = (this.Average * this.DataCount + speed) / (this.DataCount + 1);
                            this.DataCount++;
                            // For example, 51200 of 102400 bytes gives 50, and 5 s gives a
                            // timePercent of 25, so Percentage is 50.
                            var dataPercent = total * 100 / len;
                            var timePercent = GetTimePercentage();
                            this.Percentage = Math.Min(100, Math.Max(dataPercent, timePercent));
                            // TimedOut checks the TestTime just updated, so a long package stops
                            // mid-stream.
                            if (this.TimedOut(request)) return;
                        } while (total < len);

                        // The next request starts from inside this callback. This chains the
                        // packages one after another rather than running them together.
                        if (index < Packages.Length - 1)
                        {
                            if (this.TestTime.TotalSeconds < MinTestSecond)
                            {
                                this.TestDownloadPackage(index + 1);
                                return;
                            }
                        }

                        // This is reached after the largest package, or after a package that took
                        // MinTestSecond or more.
                        this.SetCompleted();
                    }
                }), new object()
            );
        }

        bool TimedOut(HttpWebRequest request)
        {
            if (this.TestTime.TotalSeconds > MaxTestSecond)
            {
                // Aborting ends the transfer, yet the test is marked successful with the figures
                // gathered so far.
                request.Abort();
                this.SetCompleted();
                return true;
            }
            return false;
        }

        void SetCompleted()
        {
            // Percentage is forced to 100 whatever the data or time share reached.
            this.Percentage = 100;
            this.Succeed = true;
            this.Completed = true;
            this.Status = "TestStatus_Completed";
        }

        void SetFailed(Exception ex)
        {
            // Status and Percentage keep their last values, and only ErrorMessage and the flags
            // change.
            this.Succeed = false;
            this.ErrorMessage = ex.Message;
            this.Completed = true;
        }

        int GetTimePercentage()
        {
            // For example, 5 s gives 25, and anything over 20 s is capped at 100.
            return Math.Min(100, (int)(this.TestTime.TotalSeconds / MaxTestSecond * 100));
        }

        void ResetStats()
        {
            this.Status = "TestStatus_Initializing";
            this.Latest = 0;
            this.Peak = 0;
            this.Bottom = 0;
            this.Average = 0;
            this.DataCount = 0;
        }

        Uri GetTestUri(string relativePath)
        {
            // An https base is built from Host and Port, and the path starting with a slash is
            // resolved from its root.
            return new Uri(new Uri(string.Format("https://{0}:{1}/", this.Host, this.Port)), relativePath);
        }

        /// <summary>
        /// These are tried smallest first: 100 KB, 500 KB, 1 MB, 3 MB, 5 MB, 10 MB.
        /// </summary>
        static readonly long[] Packages = {
            100 * 1024,
            500 * 1024,
            1024 * 1024,
            3 * 1024 * 1024,
            5 * 1024 * 1024,
            10 * 1024 * 1024
        };
    }
}
