namespace PelnoTra.Models
{
    public static class ErrorHelper
    {
        /// <summary>
        /// Makes an error of the given type. The description is the text of the type, the detail
        /// becomes the message.
        /// </summary>
        public static Error GenerateError(ErrorType type, string detail = null)
        {
            return new Error
            {
                ID = type,
                Description = GetDescription(type),
                Message = detail
            };
        }

        /// <summary>
        /// Errors of the connection rather than of the request: after them an outbox item stays
        /// queued for a later sync, and cached data is shown in place of the server's answer.
        /// </summary>
        public static bool IsCachableError(ErrorType id)
        {
            switch (id)
            {
                case ErrorType.DEVICE_OFFLINE:
                case ErrorType.CONNECTION_TIMED_OUT:
                case ErrorType.SERVER_REQUEST_FAILED:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// For example WRONG_PASSWORD gives "Wrong password". A number with no member gives
        /// "Unknown error".
        /// </summary>
        public static string GetDescription(ErrorType type)
        {
            switch (type)
            {
                case ErrorType.NO_ERROR:
                    return "";
                case ErrorType.DEVICE_OFFLINE:
                    return "Device offline";
                case ErrorType.FEATURE_NOT_AVALIABLE_IN_OFFLINE_MODE:
                    return "Feature not available in offline mode";
                case ErrorType.UNKNOWN:
                    return "Unknown error";
            }

            string name = type.ToString();
            if (!System.Enum.IsDefined(typeof(ErrorType), type))
            {
                return "Unknown error";
            }

            name = name.Replace("_", " ").ToLower();
            return char.ToUpper(name[0]) + name.Substring(1);
        }
    }
}
