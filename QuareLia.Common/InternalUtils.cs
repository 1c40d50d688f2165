/*
 * Type helper that walks a type's base-class chain to test for an open generic ancestor.
 */
namespace QuareLia.Common {
    using System;

    internal static class InternalUtils {
        public static bool IsSubclassOfRawGeneric(this Type toCheck, Type generic) {
            while (toCheck != null && toCheck != typeof(object)) {
                // Task<string> becomes Task<>, so comparing against typeof(Task<>) succeeds;
                // interfaces are not checked.
                var cur = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
                if (generic == cur) {
                    return true;
                }
                toCheck = toCheck.BaseType;
            }
            return false;
        }
    }
}
