using System;

namespace Intel.EVLEVIA.IsvSdk.Common
{
    /// <summary>
    /// What a third-party application registers with the service: its health-center tasks, its
    /// monitored software and its carousel tile.
    /// </summary>
    [Serializable]
    public class ApplicationRegistrationRequest
    {
        public ApplicationRegistrationRequest()
        {
            IsvHealthCenterData = new IsvHealthCenterData();
            IsvSwMonitorData = new IsvSwMonitorData();
            UIApp = new IsvUIApplication();
        }

        public IsvHealthCenterData IsvHealthCenterData { get; set; }
        public IsvSwMonitorData IsvSwMonitorData { get; set; }
        public IsvUIApplication UIApp { get; set; }
    }

    /// <summary>
    /// What a registration gives back: the application's id and its password.
    /// </summary>
    [Serializable]
    public class ApplicationRegistrationInfo
    {
        public string Guid { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// The answer to a registration: the application's id and its password, encrypted with the
    /// public key the application sent.
    /// </summary>
    [Serializable]
    public class EncryptedApplicationRegistrationInfo
    {
        public string Guid { get; set; }
        public byte[] EncryptedPassword { get; set; }
    }

    /// <summary>
    /// Texts of the ISV input validation.
    /// </summary>
    public static class IsvResources
    {
        public const string All_parameters_empty_exeption = "The registration has no health-center task, no monitored software and no carousel application.";
        public const string Input_validation_exception = "The {0} input is not valid.";
    }

    /// <summary>
    /// Checks that a file is a readable image, as WPF's BitmapImage does, without WPF (the service
    /// runs where WPF is not loaded).
    /// </summary>
    internal class BitmapImage
    {
        public BitmapImage(Uri uri)
        {
            using (System.Drawing.Image.FromFile(uri.IsAbsoluteUri ? uri.LocalPath : uri.OriginalString))
            {
            }
        }
    }
}
