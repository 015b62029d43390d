/*
 * Error codes with UNKNOWN at zero, negative codes below it and positive codes in numbered bands:
 * tokens 1 to 5, user and password 10 to 17, account state 21 to 24, rights and notices 29 to 31,
 * new-user fields 41 to 45, customers 50 to 57, and finishing 82 to 84.
 */
namespace PelnoTra.Models
{
    public enum ErrorType
    {
        INVALID_URL = -14,
        FILE_SIZE_LIMIT = -13,
        NOT_YET_IMPLEMENTED = -12,
        TOKEN_REFRESH_FAILED = -11,
        SERVER_REQUEST_FAILED = -10,
        CONNECTION_TIMED_OUT = -9,
        DEVICE_OFFLINE = -8,
        DATA_NOT_CACHED = -7,
        USER_NOT_LOGGED_IN = -6,

        /// <summary>
        /// No member has value -5, so casting -5 to ErrorType gives an unnamed value that matches
        /// no case.
        /// </summary>
        LOCAL_DATA_MISSING = -4,
        FEATURE_NOT_AVALIABLE_IN_OFFLINE_MODE = -3,
        SERVER_RESPONSE_INVALID = -2,
        /// <summary>
        /// Not an error: Dialogs shows only the description.
        /// </summary>
        NO_ERROR = -1,
        /// <summary>
        /// Zero is UNKNOWN, so an uninitialised ErrorType field reads as UNKNOWN, not NO_ERROR.
        /// </summary>
        UNKNOWN = 0,
        
        INVALID_TOKEN = 1,
        TOKEN_NOT_PROVIDED = 2,
        TOKEN_USERID_MISMATCH = 3,
        TOKEN_DOES_NOT_EXIST = 4,
        TOKEN_NOT_DELETED = 5,


        /// <summary>
        /// Values 6 to 9 are unassigned; the next band starts at 10.
        /// </summary>
        USER_NOT_FOUND = 10,
        USERNAME_NOT_SPECIFIED = 11,
        PASSWORD_NOT_SPECIFIED = 12,
        TOKEN_NOT_GENERATED = 13,
        WRONG_PASSWORD = 14,
        EXISTING_PASSWORD_NOT_SPECIFIED = 15,
        NEW_PASSWORD_NOT_PROVIDED = 16,
        PASSWORD_MISTYPED = 17,
        
        BAD_USER_OR_PASSWORD = 21,
        ACCOUNT_IS_DISABLED = 22,
        ACCOUNT_IS_LOCKED = 23,
        ACCOUNT_NOT_YET_ACTIVATED = 24,
        
        INSUFFICIENT_RIGHTS = 29,
        NO_OBJECTS = 30,
        ERROR_OCCURRED_IN_QUEUEING_AN_EMAIL = 31,
        
        FIRST_NAME_NOT_SPECIFIED = 41,
        LAST_NAME_NOT_SPECIFIED = 42,
        USER_ALREADY_EXISTS = 43,
        UNKNOWN_ERROR_ADDING_NEW_USER = 44,
        PASSWORD_MUST_BE_AT_LEAST_5_CHARACTERS_LONG = 45,

        NO_CUSTOMERS = 50,
        USERID_OR_USERCUSTOMERID_NOT_SPECIFIED = 51,
        INVALID_USERCUSTOMERID = 52,
        USERID_USERCUSTOMERID_MISMATCH = 53,
        NEW_CUSTOMER_NAME_IS_EMPTY = 54, 
        NO_CUSTOMERS_SELECTED = 55,
        CUSTOMERID_NOT_SPECIFIED = 56,
        INVALID_CUSTOMERID = 57,

        CANNOT_FINISH_FINISHED_FORM = 82,
        CANNOT_FINISH_FINISHED_SERVICE_LOG = 83,
        CANNOT_FINISH_FINISHED_TASK = 84

    }
}
