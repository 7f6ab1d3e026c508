using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Globalization;

namespace Intel.EVLEVIA.IsvSdk.Common
{
    /// <summary>
    /// Static checks on registration and message input; every failing check reports its result by
    /// throwing ArgumentException whose message names the part that failed, and a passing check
    /// simply returns.
    /// </summary>
    public class ValidateIsvInputData
    {
        /// <summary>
        /// Rejects a request whose three parts are all empty, then validates each part in turn, so
        /// the first invalid part throws and the later ones are not checked. A request with only
        /// one non-empty part passes this first test.
        /// </summary>
        public static void ValidateRegistrationInformation(ApplicationRegistrationRequest request, bool validateNameAndIcon)
        {            
            if ((request.IsvHealthCenterData.TasksData.Count == 0) && (request.IsvSwMonitorData.IsvSoftwareData.Count == 0) && request.UIApp.Empty)
            {
                throw new ArgumentException(IsvResources.All_parameters_empty_exeption);
            }

            ValidateHealthCenterData(request.IsvHealthCenterData);
            ValidateSwMonitorData(request.IsvSwMonitorData);
            ValidateCarouselData(request.UIApp, validateNameAndIcon);
        }

        /// <summary>
        /// An empty task list passes. Once isValid turns false, the &amp;&amp; short-circuits the
        /// rest of the loop, so File.Exists is not called for later tasks and a single exception is
        /// thrown after the loop.
        /// </summary>
        private static void ValidateHealthCenterData(IsvHealthCenterData healthCenterData)
        {
            bool isValid = true;

            // Check validity for each task data
            foreach (var task in healthCenterData.TasksData)
            {
                isValid = isValid && !string.IsNullOrEmpty(task.Name) ;
                // The command path must name a file that exists on this machine at validation
                // time, after environment variables are expanded.
                isValid = isValid && IsValidFileName(task.ExecutionCommandPath) ;
            }

            if (!isValid)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, IsvResources.Input_validation_exception, "IsvHealthCenterData"));
            }           
        }

        /// <summary>
        /// Same pattern as the task check, but only non-emptiness is tested, with no file lookup.
        /// </summary>
        private static void ValidateSwMonitorData(IsvSwMonitorData softwareData)
        {
            bool isValid = true;

            // Check validity for each software data
            foreach (var software in softwareData.IsvSoftwareData)
            {
                isValid = isValid && !string.IsNullOrEmpty(software.ApplicationName);
                isValid = isValid && !string.IsNullOrEmpty(software.ExecutableName) ;
            }

            if (!isValid)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, IsvResources.Input_validation_exception, "IsvSwMonitorData"));
            }
        }

        private static void ValidateCarouselData(IsvUIApplication carouselApp, bool validateNameAndIcon)
        {
            // An empty UI application is allowed and skips all checks, including the link.
            if(carouselApp.Empty)
            {
                return;
            }

            bool isValid = true;

            // validate Uri
            try
            {
                // The Uri constructor throws on null or on a string that is not an absolute URI,
                // so a relative link such as "help.html" fails here. Any such exception is turned
                // into the same ArgumentException used below.
                Uri descriptionLink = new Uri(carouselApp.DescriptionLinkUri);
            }
            catch
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, IsvResources.Input_validation_exception, "IsvUiApplication"));
            }

            if (validateNameAndIcon)
            {
                // isValid is still true at this point, so plain assignment loses nothing. With
                // validateNameAndIcon false, the name and large image may be missing.
                isValid = !string.IsNullOrEmpty(carouselApp.ApplicationName);
                isValid = isValid && IsValidBitmapImage(carouselApp.LargeImage);
            }

            isValid = isValid && IsValidBitmapImage(carouselApp.DescriptionImage);
            // The launch command must be an existing file, checked the same way as task command
            // paths.
            isValid = isValid && IsValidFileName(carouselApp.LaunchCommand);

            if (!isValid)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, IsvResources.Input_validation_exception, "IsvUiApplication"));
            }           
        }
        /// <summary>
        /// Needs a non-empty application id, at least one of title or message, and a defined
        /// severity. For example, id "app", title "" and message "done" passes, while
        /// (MessageSeverityLevel)7 fails even with all strings filled.
        /// </summary>
        public static void IsAddMessageParametersValid(string applicationId, MessageSeverityLevel eventSeverityLevel, string eventTitle, string message)
        {
            bool isValid = (!string.IsNullOrEmpty(applicationId) && (!string.IsNullOrEmpty(eventTitle) || !string.IsNullOrEmpty(message)) && IsSeverityLevelValid(eventSeverityLevel));
            if (!isValid)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, IsvResources.Input_validation_exception, "AddMessage"));
            }
        }

        /// <summary>
        /// Same rule as the overload above, without the severity check.
        /// </summary>
        public static void IsAddMessageParametersValid(string applicationId, string eventTitle, string message)
        {
            bool isValid = (!string.IsNullOrEmpty(applicationId) && (!string.IsNullOrEmpty(eventTitle) || !string.IsNullOrEmpty(message)));
            if (!isValid)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, IsvResources.Input_validation_exception, "AddMessage"));
            }
        }

        private static bool IsSeverityLevelValid(MessageSeverityLevel severity)
        {
            // Enum.IsDefined matches the exact value, so only 0 to 3 of MessageSeverityLevel pass.
            return Enum.IsDefined(typeof(MessageSeverityLevel), severity);
        }

        private static bool IsValidFileName(string fileName)
        {
            // EVLEVIA config UI needs environment variables to be expanded for validation use File.Exists()
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            // A relative name is resolved against the current working directory, so the result can
            // change with where the process runs.
            return File.Exists(Environment.ExpandEnvironmentVariables(fileName));
        }

        private static bool IsValidBitmapImage(string imagePath)
        {
            if (string.IsNullOrEmpty(imagePath))
            {
                return false;
            }
            try
            {
                Uri result;
                // The file must exist on disk before the Uri is built, so a web address never
                // passes here even though IsValidUri would accept it. Both read the path with its
                // environment variables expanded.
                if (IsValidFileName(imagePath) && IsValidUri(Environment.ExpandEnvironmentVariables(imagePath), out result))
                {
                    // The image only counts as valid if BitmapImage can be built from the Uri. Any
                    // exception from it, such as an unreadable or non-image file, is caught below
                    // and gives false.
                    BitmapImage image = new BitmapImage(result);
                    //BitmapImage didn't throw exception then this path is valid
                    //ok if imagePath is valid Uri
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// On false, result is null. On true, it holds the parsed Uri, which may be relative.
        /// </summary>
        private static bool IsValidUri(string uriPath, out Uri result)
        {
            if (string.IsNullOrEmpty(uriPath))
            {
                result = null;
                return false;
            }
            //ok if uriPath is relative url src = "SomePic.jpg"
            if (Uri.TryCreate(uriPath, UriKind.RelativeOrAbsolute, out result))
            {
                return true;
            }
            //ok if uriPath is absolute url ru src = "http://site.com/sompic.jpg"
            if (Uri.TryCreate(uriPath, UriKind.Absolute, out result))
            {
                return true;
            }

            return false;
        }

        
        // This API is for data entered by user: validation will not pass if any field is empty
        public static void ValidateAllFieldsFilled(ApplicationRegistrationRequest request, bool validateNameAndIcon)
        {
            if (request.IsvHealthCenterData.TasksData.Count == 0 && request.IsvSwMonitorData.IsvSoftwareData.Count == 0 && request.UIApp.Empty)
            {
                throw new ArgumentException(IsvResources.All_parameters_empty_exeption);
            }
            // One flag is shared by all sections. Each failing section throws before the next one
            // starts, so the flag is true on entry to every later section.
            bool isValid = true;

            // Check validity for each task data
            foreach (var task in request.IsvHealthCenterData.TasksData)
            {
                isValid = isValid && !string.IsNullOrEmpty(task.Name);
                isValid = isValid && !string.IsNullOrEmpty(task.ExecutionCommandPath);
            }

            if (!isValid)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, IsvResources.Input_validation_exception, "IsvHealthCenterData"));
            }

            // Check validity for each ISV software data
            foreach (var software in request.IsvSwMonitorData.IsvSoftwareData)
            {
                isValid = isValid && !string.IsNullOrEmpty(software.ApplicationName);
                isValid = isValid && !string.IsNullOrEmpty(software.ExecutableName);
            }

            if (!isValid)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, IsvResources.Input_validation_exception, "IsvSwMonitorData"));
            }
            
            // Check validity of UI application
            if (!request.UIApp.Empty)
            {
                // validate Uri
                try
                {
                    // Same absolute-URI requirement as in ValidateCarouselData, but failures here
                    // are reported under the name "Carousel".
                    Uri descriptionLink = new Uri(request.UIApp.DescriptionLinkUri);
                }
                catch
                {
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, IsvResources.Input_validation_exception, "Carousel"));
                }

                if (validateNameAndIcon)
                {
                    isValid = !string.IsNullOrEmpty(request.UIApp.ApplicationName);
                    // The empty check is repeated before IsValidBitmapImage, which also returns
                    // false on empty, so either check alone rejects a missing image.
                    isValid = isValid && !string.IsNullOrEmpty(request.UIApp.LargeImage);
                    isValid = isValid && IsValidBitmapImage(request.UIApp.LargeImage);
                }

                isValid = isValid && !string.IsNullOrEmpty(request.UIApp.DescriptionImage);
                isValid = isValid && !string.IsNullOrEmpty(request.UIApp.LaunchCommand);
            }

            // Reached with isValid false only from the UI application checks, since the earlier
            // sections already threw.
            if (!isValid)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, IsvResources.Input_validation_exception, "Carousel"));
            }
        }
        
    }
    /// <summary>
    /// Registration gives back ApplicationRegistrationInfo. The other calls take a SecureString
    /// token and a guid to identify the registration they act on.
    /// </summary>
    public interface IIsv
    {
        ApplicationRegistrationInfo RegisterApplication(ApplicationRegistrationRequest request, string applicationName);
        void UnregisterApplication(System.Security.SecureString isvToken, string guid);
        void UpdateIsvRegistration(System.Security.SecureString isvToken, string guid, ApplicationRegistrationRequest request);
        void AddMessage(System.Security.SecureString isvToken, string guid, int eventId, MessageSeverityLevel eventSeverityLevel, string eventTitle, string message);
    }

    /// <summary>
    /// Status codes stored as int values, mostly negative, with Succeed as zero. They are compared
    /// by value, so a changed number breaks any code that matches on it.
    /// </summary>
    public enum IsvStatus
    {
        Failed = -2146893823,
        UserDeclined = -2146893805,
        Succeed = 0,
        InvalidPassword = -214689304,
        InvalidInput = -214689303,
        Unsigned = -214689302,
        NotConfigured = -214689301,
        InvalidParameter = -2146893822,
        Unauthorized = -2146893816,
        InvalidOperation = -2146893819,
        NotExists = -214689300,
        AlreadyExists = -214689299,
        // The main window's replies on the registration pipe, which sends the names: each has its
        // own value so that its name is the one sent.
        IsvFailed = -214689298,
        IsvPermissionDenied = -214689297,
        IsvParamMissing = -214689296,
        IsvEvleviaPasswordNotSet = -214689295,
        PasswordNotConfigure = -214689294,
        IsvUserDecliendEula = -214689293
    }

    /// <summary>
    /// Explicit values start at 1, so default(IsvTaskFrequency), which is 0, is not one of the
    /// named members.
    /// </summary>
    public enum IsvTaskFrequency
    {
        Daily = 1,
        Weekly = 2
    }

    /// <summary>
    /// Distinguishes whether the monitored executable is run as a process or as a service.
    /// </summary>
    public enum ExcecutableType
    {
        Process = 0,
        Service = 1
    }

    /// <summary>
    /// These four values are the only ones IsSeverityLevelValid accepts. None is 0 and so is also
    /// the default value of the enum.
    /// </summary>
    public enum MessageSeverityLevel
    {
        None = 0,
        Normal = 1,
        Warning = 2,
        Error = 3,
    }
}
