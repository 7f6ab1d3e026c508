/*
 * Helpers that call methods on the service's WMI classes by name, plus the enrollment values,
 * polling and SecureString helpers the tests share. Call and Invoke target EVLEVIA_ServiceManager,
 * and their On variants take any class. The Call variants turn the ReturnValue output into a
 * Status, while the Invoke variants return the whole output object so callers can read named
 * outputs.
 */
using System;
using System.Management;
using System.Security;
using System.Threading;
using Intel.EVLEVIA.ServiceManager.Common;

namespace Intel.EVLEVIA.ServiceManager.Tests
{
    /// <summary>
    /// Calls of the service's WMI classes as the tests make them.
    /// </summary>
    public static class Service
    {
        public const string Password = "Passw0rd!x";
        public const string Answer = "Rex-Answer1!";

        /// <summary>
        /// Enrolls with the firmware user password, Password, a question and Answer, all of which
        /// later tests check. It returns the raw code so callers can compare it with 0 or cast it
        /// to Status.
        /// </summary>
        public static int Enroll()
        {
            return (int)Call("EnrollService", "serviceFwUserPassword", "Fw-User-Pass1".ToCharArray(), "servicePassword", Password.ToCharArray(),
                             "remediationQuestion", "Pet?", "remediationAnswer", Answer.ToCharArray());
        }

        public static Status Call(string method, params object[] namesAndValues)
        {
            return CallOn("EVLEVIA_ServiceManager", method, namesAndValues);
        }

        public static Status CallOn(string className, string method, params object[] namesAndValues)
        {
            return (Status)Convert.ToInt32(InvokeOn(className, method, namesAndValues)["ReturnValue"]);
        }

        public static ManagementBaseObject Invoke(string method, params object[] namesAndValues)
        {
            return InvokeOn("EVLEVIA_ServiceManager", method, namesAndValues);
        }

        /// <summary>
        /// namesAndValues must hold an even number of items, alternating parameter name and value.
        /// Each value is written into the method's in-parameters, and the invocation's output
        /// object is returned.
        /// </summary>
        public static ManagementBaseObject InvokeOn(string className, string method, params object[] namesAndValues)
        {
            using (var managementClass = new ManagementClass(@"root\SynoLor:" + className))
            {
                var inParameters = managementClass.GetMethodParameters(method);
                for (var i = 0; i < namesAndValues.Length; i += 2)
                    inParameters[(string)namesAndValues[i]] = namesAndValues[i + 1];
                return managementClass.InvokeMethod(method, inParameters, null);
            }
        }

        /// <summary>
        /// Reads until the value is done, for at most 30 seconds; the last value read.
        /// </summary>
        public static T WaitFor<T>(Func<T> read, Func<T, bool> done)
        {
            // The value is read once before the first check, so a value that is already done
            // returns without sleeping. At the deadline the loop stops whether or not the value is
            // done, and the caller's assertion decides.
            var deadline = DateTime.Now.AddSeconds(30);
            T value = read();
            while (!done(value) && DateTime.Now < deadline)
            {
                Thread.Sleep(250);
                value = read();
            }
            return value;
        }

        public static SecureString Secure(string text)
        {
            // Copies the text one character at a time. The caller receives the new SecureString.
            var secure = new SecureString();
            foreach (var c in text)
                secure.AppendChar(c);
            return secure;
        }
    }
}
