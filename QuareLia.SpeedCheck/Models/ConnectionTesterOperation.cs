/*
 * Kinds of test a ConnectionTester can be started with.
 */
namespace QuareLia.SpeedCheck.Models
{
    public enum ConnectionTesterOperation
    {
        Download,
        Upload,
        Ping,
    }
}
