/*
 * Runs the signed-in session and every exchange with the app's web API. The current user lives in
 * Settings and passwords live in a platform credential store. One shared HttpClient carries a
 * Token header that follows that user. GetAsync and PostAsync turn offline states, timeouts and
 * failures into error text instead of exceptions, and cache each good reply under its request URL;
 * on a token error PostAsync logs in again through RefreshToken and resends once. Most endpoints
 * pair a cached read with an Async post to the same URL, and a crawler and a file downloader fill
 * the cache in the background.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Auth;
using PelnoTra.Helpers;
using PelnoTra.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Plugin.DeviceInfo;
using FFImageLoading;

namespace PelnoTra.Managers
{
    #region SessionManager
    /// <summary>
    /// Session manager.
    /// </summary>
    public class SessionManager : ISessionManager, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// These are static, so every SessionManager instance shares them, including the throwaway
        /// instances sent as message senders further down. GetUsernameKey reads _appName directly,
        /// so SetAppName must run before any credential is saved or read. With no name set, every
        /// key starts with just the underscore.
        /// </summary>
        private static string _appName = null;
        private static string _appID = null;
        private static string _home = null;
        /// <summary>
        /// Read from the persisted user on every access rather than cached here, so it changes as
        /// soon as CurrentUser's setter stores a new user. It is null when nobody is logged in.
        /// </summary>
        static string Token => Settings.LoggedInUser?.Token;

        public string AppName => _appName;
        public string AppID => _appID;
        public string Home => _home;
        /// <summary>
        /// Needs a logged-in user, because CurrentUser.ID is read without a null check. With Home
        /// set to "home.php" and a user ID of 42 it yields "home.php?userID=42".
        /// </summary>
        public string HomeFull => Home + "?userID=" + CurrentUser.ID.ToString();

        public void SetAppName(string newAppName)
        {
            _appName = newAppName;
        }
        public void SetAppID(string newAppID)
        {
            _appID = newAppID;
        }
        public void SetHome(string newHome)
        {
            _home = newHome;
        }

        /// <summary>
        /// Settings stores a plain int, with 0 meaning no previous user, so the getter maps 0 to
        /// null and the setter maps null back to 0. A real user ID of 0 therefore reads back as
        /// null.
        /// </summary>
        public int? PreviousUserID
        {
            get
            {
                if (Settings.PreviousUserID == 0) { return null; }
                return Settings.PreviousUserID;
            }
            set
            {
                if (value == null) { Settings.PreviousUserID = 0; }
                else { Settings.PreviousUserID = (int)value; }
                // Sent on every assignment, even when the value did not change. Listeners receive
                // the stored int, so a cleared value arrives as 0 rather than null.
                MessagingCenter.Send(new PrevUserChangedMessage(Settings.PreviousUserID), "PrevUserChangedMessage");
            }
        }

        /// <summary>
        /// The getter reads Settings each time, so the user survives restarts. The private setter
        /// is the only place in this class that changes the logged-in user, and GetUser and Logout
        /// go through it.
        /// </summary>
        public User CurrentUser
        {
            get { return Settings.LoggedInUser; }
            private set
            {
                // Only a non-null user updates PreviousUserID, so setting null to log out leaves
                // the previous ID in place; Logout clears it in a separate step.
                if (value != null)
                {
                    PreviousUserID = (int?)(value.ID);
                }
                // The user must be stored before RefreshDefaultToken runs, because the Token
                // property reads Settings.LoggedInUser. If the two lines swapped, the header would
                // keep the old user's token.
                Settings.LoggedInUser = value;
                RefreshDefaultToken(httpClient);
                // Subscribers are told only after the header is updated, so a request they send in
                // response already carries the new token.
                MessagingCenter.Send(new UserChangedMessage(Settings.LoggedInUser), "UserChangedMessage");
            }
        }
        /// <summary>
        /// Removes any existing Token header before adding the current value, so the client never
        /// sends two Token values. It is called both when the static client is built and on every
        /// user change.
        /// </summary>
        public static void RefreshDefaultToken(HttpClient toRefresh)
        {
            if (toRefresh.DefaultRequestHeaders.Contains("Token"))
            {
                toRefresh.DefaultRequestHeaders.Remove("Token");
            }
            toRefresh.DefaultRequestHeaders.Add("Token", Token);
        }

        /// <summary>
        /// The order matters. Credentials are wiped first. The server-side token is deleted while
        /// CurrentUser is still set, so that request still carries the old Token header. Only then
        /// is the user cleared, which resets the header and notifies listeners, and the previous
        /// user ID is cleared last. The method always returns true.
        /// </summary>
        public async Task<bool> Logout()
        {
            await DeleteCredentials();
            await DeleteToken();
            CurrentUser = null;
            PreviousUserID = null;
            return true;
        }
        /// <summary>
        /// Builds the SecureStorage key for a user's password from the app name, an underscore and
        /// the MD5 of the lower-cased username. "Bob" and "bob" therefore share one key.
        /// </summary>
        public static string GetUsernameKey(string username)
        {
            return _appName + "_" + Hashes.CreateMD5(username.ToLower());
        }

        /// <summary>
        /// Uses the same Android version test as SaveCredentials and GetPassword. On Android with a
        /// major version of at most 4 and a minor version below 4, passwords are Xamarin.Auth
        /// accounts under AppName; on every other device they are SecureStorage entries. All three
        /// methods must keep the same test, or a saved password would be looked for in the other
        /// store.
        /// </summary>
        public async Task<bool> DeleteCredentials()
        {
            if (Device.RuntimePlatform == Device.Android && CrossDeviceInfo.Current.VersionNumber.Major <= 4 && CrossDeviceInfo.Current.VersionNumber.Minor < 4)
            {
                // A fresh AccountStore is created for the lookup and for each delete. A failure on
                // one account is swallowed so that the loop moves on to the next.
                var accounts = await AccountStore.Create().FindAccountsForServiceAsync(AppName);
                foreach (var a in accounts)
                {
                    try
                    {
                        await AccountStore.Create().DeleteAsync(a, AppName);
                    }
                    catch (Exception)
                    {
                        //ignore all issues to prevent a crash, and try the next task.
                    }
                }
            }
            else
            {
                // RemoveAll empties the app's whole SecureStorage, not just the password keys
                // built by GetUsernameKey.
                SecureStorage.RemoveAll();
            }
            return false;
        }

        /// <summary>
        /// Keeps the stored entry but empties the password. On SecureStorage devices this leaves an
        /// empty string under the user's key; on the account store the Password property is
        /// dropped, so GetPassword returns null.
        /// </summary>
        public async Task<bool> DeletePasswordCredential()
        {
            return await ChangePasswordCredential("");
        }
        /// <summary>
        /// Saves under the logged-in user's name. With nobody logged in, GetUsername returns null
        /// and SaveCredentials then stores nothing, though it still returns true.
        /// </summary>
        public async Task<bool> ChangePasswordCredential(string password)
        {
            string userName = GetUsername();
            return await SaveCredentials(userName, password);
        }

        /// <summary>
        /// Returns null for a null or empty name. Otherwise it returns the first stored account
        /// whose username matches the name case-insensitively. If none matches, it returns a new
        /// Account holding only the username; that account is not saved until SaveCredentials calls
        /// SaveAsync.
        /// </summary>
        [Obsolete]
        public async Task<Account> GetAccount(string username)
        {
            if (string.IsNullOrEmpty(username)) { return null; }
            List<Account> accs = (await AccountStore.Create().FindAccountsForServiceAsync(AppName)).Where((acc) => (acc.Username.ToLower() == username.ToLower())).ToList();
            if (accs.Count > 0)
            {
                return accs.ElementAt(0);
            }
            return new Account()
            {
                Username = username
            };
        }

        /// <summary>
        /// Does nothing for a null, empty or whitespace username. Otherwise it writes to whichever
        /// store the Android version test selects, and it returns true in every case.
        /// </summary>
        public async Task<bool> SaveCredentials(string userName, string password)
        {
            if (!string.IsNullOrWhiteSpace(userName))
            {
                if (Device.RuntimePlatform == Device.Android && CrossDeviceInfo.Current.VersionNumber.Major <= 4 && CrossDeviceInfo.Current.VersionNumber.Minor < 4)
                {
                    Account acc = await GetAccount(userName);
                    // Any old password is taken off the account first, so the account never ends
                    // up holding both the old and the new value.
                    if (acc.Properties.ContainsKey("Password"))
                    {
                        while (acc.Properties.ContainsKey("Password"))
                        {
                            acc.Properties.Remove("Password");
                        }
                    }

                    // An empty password leaves the account saved with no Password property; this
                    // is how DeletePasswordCredential clears it on this path.
                    if (!string.IsNullOrEmpty(password))
                    {
                        acc.Properties.Add("Password", password);
                    }
                    await AccountStore.Create().SaveAsync(acc, AppName);

                }
                else
                {
                    // On this path an empty password is stored as the empty string, not removed.
                    await SecureStorage.SetAsync(GetUsernameKey(userName), password);
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the name from the persisted user, so it returns null after Logout or before the
        /// first successful GetUser.
        /// </summary>
        public string GetUsername()
        {
            if (CurrentUser != null)
            {
                return CurrentUser.Username;
            }
            return null;
        }
        /// <summary>
        /// Returns null when nobody is logged in. On the old Android path it reads the Password
        /// property of the matching account, or returns null if the property is absent.
        /// </summary>
        public async Task<string> GetPassword()
        {
            if (CurrentUser == null)
            {
                return null;
            }
            if (Device.RuntimePlatform == Device.Android && CrossDeviceInfo.Current.VersionNumber.Major <= 4 && CrossDeviceInfo.Current.VersionNumber.Minor < 4)
            {
                Account acc = await GetAccount(CurrentUser.Username);
                if (acc != null && acc.Properties.ContainsKey("Password"))
                {
                    return acc.Properties["Password"];
                }
                return null;
            }
            // Runs the Xamarin.Auth migration for AppName before every SecureStorage read, then
            // looks up the key built from the current username.
            await SecureStorageAccountStore.MigrateAllAccountsAsync(AppName);
            return await SecureStorage.GetAsync(GetUsernameKey(CurrentUser.Username));
        }
        /// <summary>
        /// Logs in again with the stored username and password so that PostAsync can resend a
        /// request that failed on its token. The returned model carries the new User and its Error.
        /// An empty model with no Error means the caller may go ahead and retry.
        /// </summary>
        public async Task<UniversalModel> RefreshToken()
        {
            // The token is captured before waiting on the lock. If another caller refreshes while
            // this one waits, the token differs on entry, the login is skipped, and the empty
            // model lets this caller retry with the token the other caller obtained.
            string oldToken = Token;
            await tokenLock.WaitAsync();
            try
            {
                string username = GetUsername();
                string password = await GetPassword();
                // A blank username also skips the login and returns an empty model, which
                // PostAsync reads as a successful refresh.
                if (!string.IsNullOrWhiteSpace(username) && oldToken == Token)
                {
                    User user = await GetUser(username, password);
                    return new UniversalModel() { User = user, Error = user.Error };
                }
            }
            finally
            {
                // Released in finally, so a throwing GetUser cannot leave the single slot taken
                // and block every later refresh.
                tokenLock.Release();
            }
            return new UniversalModel();
        }
        /// <summary>
        /// Posts an empty form; the Token header on the shared client tells the server which token
        /// to drop. The reply is ignored and the method returns true.
        /// </summary>
        public async Task<bool> DeleteToken()
        {
            string APIScript = "deleteToken.php";
            await PostAsync(APIScript, new MultipartFormDataContent());
            return true;
        }

        /// <summary>
        /// Has a single slot and is not re-entrant. RefreshToken holds it while it calls GetUser,
        /// and GetUser posts with autoRetry false, so that nested call never reaches RefreshToken
        /// again. If it did, it would wait on the slot the outer call already holds.
        /// </summary>
        private static readonly SemaphoreSlim tokenLock = new SemaphoreSlim(1);
        /// <summary>
        /// Static field initializers run in textual order, so this one runs GetHttpClient before
        /// ConnectionLeaseTimeout below is initialized. GetHttpClient writes
        /// LastConnectionLeaseTimeout, which has no initializer of its own. Giving it one would
        /// overwrite the timestamp set here.
        /// </summary>
        public static readonly HttpClient httpClient = GetHttpClient();

        protected static HttpClient GetHttpClient()
        {
            // The base address comes from an environment variable, with a built-in default.
            // Request URLs are made by appending the script name to the base address's string
            // form. The base must therefore end in a slash, or the host path and script name run
            // together. Every request carries the DeviceID header and times out after 30 seconds.
            HttpClient httpClient = new HttpClient
            {
                BaseAddress = new Uri(Environment.GetEnvironmentVariable("PELNOTRA_API_URL") ?? "https://api.example/"),
                DefaultRequestHeaders = {
                    {"DeviceID", CrossDeviceInfo.Current.Id }
                },
                Timeout = TimeSpan.FromSeconds(30),
            };
            // Applies the persisted user's token from the very first request, before any
            // CurrentUser change has happened in this run.
            RefreshDefaultToken(httpClient);

            httpClient.DefaultRequestHeaders.ConnectionClose = false;
            // Stamping the lease now means requests in the first minute reuse connections rather
            // than closing one straight away.
            LastConnectionLeaseTimeout = DateTime.Now;

            return httpClient;
        }
        /// <summary>
        /// One minute. ConnectionLeaseHitTimeout compares against this span.
        /// </summary>
        public static readonly TimeSpan ConnectionLeaseTimeout = new TimeSpan(0, 1, 0);
        /// <summary>
        /// Holds the time of the last forced close. Null means the next request must close its
        /// connection; every failed or throwing request sets it to null.
        /// </summary>
        public static DateTime? LastConnectionLeaseTimeout;
        /// <summary>
        /// True when no stamp exists or more than a minute has passed. With a stamp at t, a request
        /// at t+45s keeps the connection open. A request at t+65s sends Connection: close and
        /// re-stamps, so roughly once a minute one request forces a fresh connection.
        /// </summary>
        public static bool ConnectionLeaseHitTimeout { get
            {
                return (!LastConnectionLeaseTimeout.HasValue || DateTime.Now > LastConnectionLeaseTimeout.Value + ConnectionLeaseTimeout);
            } }

        /// <summary>
        /// Keyed by FileRecord.URLHash. A value in 0 to 1 is the downloaded fraction, -1 marks a
        /// failed download, and null means no progress is known. DownloadFile and
        /// DownloadFileStatus are the only writers in the code shown; the dictionary is per
        /// instance, unlike the static client.
        /// </summary>
        private readonly ConcurrentDictionary<string, double?> fileRecordDownloads = new ConcurrentDictionary<string, double?>();

        #region methods
        /// <summary>
        /// Reads the reply cached for the current user and URL, with no network access. A cache
        /// error is wrapped as JSON with an "error" key so that GetUniversalModel reads it like a
        /// server error. Otherwise the stored response text is returned unchanged.
        /// </summary>
        private string StringFromCache(string url)
        {
            CacheManager cacheManager = new CacheManager();
            APIQueryCache localCachedResult = cacheManager.GetCacheItem(CurrentUser, url);
            if (localCachedResult.error != null)
            {
                return JsonConvert.SerializeObject(new Dictionary<String, Object> { { "error", localCachedResult.error } });
            }
            return localCachedResult.APIQueryResponse;
        }

        /// <summary>
        /// Sends a GET to the base address plus url and always returns a StringResponse; failures
        /// become error text instead of exceptions. callerName is filled in by the compiler, but
        /// nothing in this method reads it.
        /// </summary>
        public async Task<StringResponse> GetAsync(string url, [System.Runtime.CompilerServices.CallerMemberName] string callerName = "")
        {
            // With no internet access it returns at once with a DEVICE_OFFLINE error and sends no
            // request.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                Error noConnectionError = ErrorHelper.GenerateError(ErrorType.DEVICE_OFFLINE);
                return new StringResponse() { Response = "{error:" + JsonConvert.SerializeObject(noConnectionError) + "}" };
            }

            try
            {
                CacheManager cacheManager = new CacheManager();
                // A 30-second cancellation on top of the client's own 30-second timeout; either
                // one ends the wait with TaskCanceledException, which the catch below maps to
                // CONNECTION_TIMED_OUT.
                CancellationTokenSource cts = new CancellationTokenSource(30000);
                System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                sw.Start();
                HttpResponseMessage responseMessage;
                HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, new Uri(httpClient.BaseAddress + url));
                httpRequestMessage.Headers.ConnectionClose = false;
                // Sets Connection: close on this one request when the lease has run out, and
                // re-stamps the lease at once so that only this request closes.
                if (ConnectionLeaseHitTimeout) {
                    httpRequestMessage.Headers.ConnectionClose = true;
                    LastConnectionLeaseTimeout = DateTime.Now;
                }
                responseMessage = await httpClient.SendAsync(httpRequestMessage, cts.Token);
                sw.Stop();
                if (!responseMessage.IsSuccessStatusCode)
                {
                    // Clearing the stamp makes the next request close its connection, so a failed
                    // reply is not followed by reuse of the same connection.
                    LastConnectionLeaseTimeout = null;
                    string resultString = "IsSuccessStatusCode -> ";
                    resultString += string.Format("StatusCode: '{0}'\n", responseMessage.StatusCode);
                    resultString += string.Format("ReasonPhrase: '{0}'\n", responseMessage.ReasonPhrase);
                    resultString += string.Format("Headers: '{0}'\n", responseMessage.Headers.ToString());

                    // The error detail joins the status code, reason phrase and response headers,
                    // each on its own line.
                    return new StringResponse() { Response = ErrorHelper.GenerateError(ErrorType.SERVER_REQUEST_FAILED, resultString).ToString() };
                }

                StringResponse response = new StringResponse()
                {
                    Response = await GetStringFromHttpResponseMessage(responseMessage)
                };
                // Only a successful status is cached. StringFromCache later reads it back under
                // the same user and url, which is why the sync and Async endpoint methods must
                // build identical URLs.
                await cacheManager.UpdateCacheItem(CurrentUser, url, response);
                return response;

            }
            catch (System.Threading.Tasks.TaskCanceledException e)
            {
                // Raised when either the local token or the client's timeout fires. Like every
                // catch here, it clears the lease so the next request opens a fresh connection.
                LastConnectionLeaseTimeout = null;
                return new StringResponse() { Response = ErrorHelper.GenerateError(ErrorType.CONNECTION_TIMED_OUT, e.GetType().ToString()).ToString() }; ;
            }
            catch (HttpRequestException e)
            {
                LastConnectionLeaseTimeout = null;
                Exception detailedException = e;
                // GetBaseException returns the innermost exception, whose message names the actual
                // network fault rather than the HttpRequestException wrapper.
                Exception baseException = e.GetBaseException();
                if (baseException is Exception)
                {
                    detailedException = baseException;
                }
                string errorType = detailedException?.GetType().ToString();
                string errorMessage = detailedException?.Message;
                // Three known messages are matched exactly. Connection timed out and Network is
                // unreachable map to CONNECTION_TIMED_OUT, and Network subsystem is down maps to
                // DEVICE_OFFLINE. Any other message becomes SERVER_REQUEST_FAILED with the type
                // and message text.
                if (errorMessage == "Connection timed out")
                {
                    return new StringResponse() { Response = ErrorHelper.GenerateError(ErrorType.CONNECTION_TIMED_OUT, errorType).ToString() };
                }
                else if (errorMessage == "Network subsystem is down")
                {
                    return new StringResponse() { Response = ErrorHelper.GenerateError(ErrorType.DEVICE_OFFLINE, errorType).ToString() };
                }
                else if (errorMessage == "Network is unreachable")
                {
                    return new StringResponse() { Response = ErrorHelper.GenerateError(ErrorType.CONNECTION_TIMED_OUT, errorType).ToString() };
                }
                string errorResult = "";
                errorResult += string.Format("Type: '{0}',", errorType);
                errorResult += string.Format("Message: '{0}'", errorMessage);
                return new StringResponse() { Response = ErrorHelper.GenerateError(ErrorType.SERVER_REQUEST_FAILED, errorResult).ToString() };
            }
            catch (System.Net.Sockets.SocketException e)
            {
                LastConnectionLeaseTimeout = null;
                Exception detailedException = e;
                Exception baseException = e.GetBaseException();
                if (baseException is Exception)
                {
                    detailedException = baseException;
                }
                string errorType = detailedException?.GetType().ToString();
                string errorMessage = detailedException?.Message;
                // For socket errors only Network is unreachable gets its own mapping; every other
                // socket error falls through to SERVER_REQUEST_FAILED.
                if (errorMessage == "Network is unreachable")
                {
                    return new StringResponse() { Response = ErrorHelper.GenerateError(ErrorType.CONNECTION_TIMED_OUT, errorType).ToString() };
                }
                string errorResult = "";
                errorResult += string.Format("Type: '{0}',", errorType);
                errorResult += string.Format("Message: '{0}'", errorMessage);
                return new StringResponse() { Response = ErrorHelper.GenerateError(ErrorType.SERVER_REQUEST_FAILED, errorResult).ToString() };
            }
            catch (Exception e)
            {
                // Catches anything left over, so GetAsync's callers never see an exception from
                // the send or the caching steps.
                LastConnectionLeaseTimeout = null;
                string errorType = e?.GetType().ToString();
                string errorMessage = e?.Message;
                string errorResult = "";
                errorResult += string.Format("Type: '{0}',", errorType);
                errorResult += string.Format("Message: '{0}'", errorMessage);
                return new StringResponse() { Response = ErrorHelper.GenerateError(ErrorType.SERVER_REQUEST_FAILED, errorResult).ToString() };
            }
        }

        /// <summary>
        /// The main request path. It posts multipart content to the base address plus url and
        /// returns the reply or error text. On a token error it refreshes the token and resends
        /// once. The last successful reply is cached under url. callerName is filled in by the
        /// compiler with the calling method's name and picks the offline error below.
        /// </summary>
        public async Task<StringResponse> PostAsync(string url, MultipartFormDataContent httpContent, bool autoRetry = true, bool forceCache = false, bool forceOnline = false, string TransactionID = null, [System.Runtime.CompilerServices.CallerMemberName] string callerName = "")
        {
            // The TransactionID header goes on the content, not on the request, so it also travels
            // with the retried request that reuses this content.
            if (TransactionID != null) { httpContent.Headers.Add("TransactionID", TransactionID); }

            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // The offline error depends on the caller's method name, so renaming one of the
                // methods listed here changes what it reports offline. A call routed through
                // another method reports that method's name instead.
                switch (callerName)
                {
                    // An offline login reports USER_NOT_LOGGED_IN. That error is not in GetUser's
                    // list of credential errors, so an offline attempt keeps the stored user and
                    // password.
                    case "GetUser":
                        Error getUserError = ErrorHelper.GenerateError(ErrorType.USER_NOT_LOGGED_IN);
                        return new StringResponse() { Response = "{error:" + JsonConvert.SerializeObject(getUserError) + "}" };
                    // These callers get FEATURE_NOT_AVALIABLE_IN_OFFLINE_MODE. Every other caller
                    // gets DEVICE_OFFLINE.
                    case "AssignCustomersAsync":
                    case "ResetPassword":
                    case "GetAppVersion":
                    case "ChangePassword":
                    case "CreateAccount":
                    case "PutDeviceTokenAsync":
                    case "DeleteSavedCheckFormResponse":
                    case "DeleteTaskModel":
                    case "DeleteServiceLog":
                        Error featureNotAvaliableError = ErrorHelper.GenerateError(ErrorType.FEATURE_NOT_AVALIABLE_IN_OFFLINE_MODE);
                        return new StringResponse() { Response = "{error:" + JsonConvert.SerializeObject(featureNotAvaliableError) + "}" };
                    default:
                        Error noConnectionError = ErrorHelper.GenerateError(ErrorType.DEVICE_OFFLINE);
                        return new StringResponse() { Response = "{error:" + JsonConvert.SerializeObject(noConnectionError) + "}" };
                }
            }

            try
            {
                CacheManager cacheManager = new CacheManager();
                // One cancellation source covers both the first send and the retry, so the two
                // sends together get 30 seconds.
                CancellationTokenSource cancellationTokenSource = new CancellationTokenSource(30000);
                System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                sw.Start();
                HttpResponseMessage postResponse;
                HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, new Uri(httpClient.BaseAddress + url))
                {
                    Content = httpContent,
                };
                httpRequestMessage.Headers.ConnectionClose = false;
                if (ConnectionLeaseHitTimeout) {
                    httpRequestMessage.Headers.ConnectionClose = true;
                    LastConnectionLeaseTimeout = DateTime.Now;
                }
                postResponse = await httpClient.SendAsync(httpRequestMessage, cancellationTokenSource.Token);
                sw.Stop();

                // A non-success status returns straight away, before any token check, so only
                // replies the server sent with a success status can trigger a retry.
                if (!postResponse.IsSuccessStatusCode)
                {
                    string resultString = "IsSuccessStatusCode -> ";
                    resultString += string.Format("StatusCode: '{0}'\n", postResponse.StatusCode);
                    resultString += string.Format("ReasonPhrase: '{0}'\n", postResponse.ReasonPhrase);
                    resultString += string.Format("Headers: '{0}'\n", postResponse.Headers.ToString());

                    return new StringResponse() { Response = ErrorHelper.GenerateError(ErrorType.SERVER_REQUEST_FAILED, resultString).ToString() };
                }
                string responseString = await GetStringFromHttpResponseMessage(postResponse);
                // The body is read here only to look for an error. If no retry happens, the same
                // response content is read again below.
                Error responseError = GetError(responseString);
                // Only these four token errors cause a refresh and resend; any other error in the
                // body is returned to the caller unchanged.
                List<ErrorType> errToReattempt = new List<ErrorType>() { ErrorType.INVALID_TOKEN, ErrorType.TOKEN_NOT_PROVIDED, ErrorType.TOKEN_USERID_MISMATCH, ErrorType.TOKEN_DOES_NOT_EXIST };

                if (responseError != null)
                {
                    // GetUser passes autoRetry false, which stops the loop GetUser, PostAsync,
                    // RefreshToken, GetUser, and also keeps the nested call off the token lock.
                    if (autoRetry && errToReattempt.Contains(responseError.ID))
                    {
                        //Should refresh token.
                        var refreshResult = await RefreshToken();
                        // A refresh with no Error counts as success. That includes the cases where
                        // another caller had already refreshed, or no username was stored.
                        if (refreshResult.Error == null)
                        {
                            //Token was refreshed.
                            HttpRequestMessage retryRequestMessage = new HttpRequestMessage(HttpMethod.Post, new Uri(httpClient.BaseAddress + url))
                            {
                                Content = httpContent,
                            };
                            // The resend reuses the same httpContent and follows the same
                            // connection-lease rule as the first send. The shared client now
                            // carries the refreshed Token header.
                            retryRequestMessage.Headers.ConnectionClose = false;
                            if (ConnectionLeaseHitTimeout) {
                                retryRequestMessage.Headers.ConnectionClose = true;
                                LastConnectionLeaseTimeout = DateTime.Now;
                            }
                            postResponse = await httpClient.SendAsync(retryRequestMessage, cancellationTokenSource.Token);
                        }
                        else
                        {
                            // A failed refresh returns TOKEN_REFRESH_FAILED whose detail holds the
                            // numeric ID and description of the refresh error, for example "ID: 5,
                            // Description: ...".
                            string refreshTokenInfo = string.Format("ID: {0}, Description: {1}", (int)refreshResult.Error.ID, refreshResult.Error.Description);
                            return new StringResponse() { Response = ErrorHelper.GenerateError(ErrorType.TOKEN_REFRESH_FAILED, refreshTokenInfo).ToString(), };
                        }
                    }
                }
                // postResponse is the resent reply after a successful refresh, otherwise the first
                // reply, so the error body from the first send is what gets returned when no
                // refresh happened.
                StringResponse response = new StringResponse()
                {
                    Response = await GetStringFromHttpResponseMessage(postResponse)
                };
                // Cached under the url including its query string; this is the key StringFromCache
                // uses.
                await cacheManager.UpdateCacheItem(CurrentUser, url, response);
                return response;
            }
            catch (System.Threading.Tasks.TaskCanceledException e)
            {
                // The catch blocks mirror GetAsync's: each one clears the lease and maps known
                // timeout, unreachable and subsystem-down messages to their error types, and
                // anything else to SERVER_REQUEST_FAILED.
                LastConnectionLeaseTimeout = null;
                return new StringResponse() { Response = ErrorHelper.GenerateError(ErrorType.CONNECTION_TIMED_OUT, e.GetType().ToString()).ToString() };
            }
            catch (HttpRequestException e)
            {
                LastConnectionLeaseTimeout = null;
                Exception detailedException = e;
                Exception baseException = e.GetBaseException();
                if (baseException is Exception)
                {
                    detailedException = baseException;
                }
                string errorType = detailedException?.GetType().ToString();
                string errorMessage = detailedException?.Message;
                if (errorMessage == "Connection timed out")
                {
                    return new StringResponse() { Response = ErrorHelper.GenerateError(ErrorType.CONNECTION_TIMED_OUT, errorType).ToString() }; ;
                }
                else if (errorMessage == "Network subsystem is down")
                {
                    return new StringResponse() { Response = ErrorHelper.GenerateError(ErrorType.DEVICE_OFFLINE, errorType).ToString() }; ;
                }
                else if (errorMessage == "Network is unreachable")
                {
                    return new StringResponse() { Response = ErrorHelper.GenerateError(ErrorType.CONNECTION_TIMED_OUT, errorType).ToString() }; ;
                }
                string errorResult = "";
                errorResult += string.Format("Type: '{0}',", errorType);
                errorResult += string.Format("Message: '{0}'", errorMessage);
                return new StringResponse() { Response = ErrorHelper.GenerateError(ErrorType.SERVER_REQUEST_FAILED, errorResult).ToString() };
            }
            catch (System.Net.Sockets.SocketException e)
            {
                LastConnectionLeaseTimeout = null;
                Exception detailedException = e;
                Exception baseException = e.GetBaseException();
                if (baseException is Exception)
                {
                    detailedException = baseException;
                }
                string errorType = detailedException?.GetType().ToString();
                string errorMessage = detailedException?.Message;
                if (errorMessage == "Network is unreachable")
                {
                    return new StringResponse() { Response = ErrorHelper.GenerateError(ErrorType.CONNECTION_TIMED_OUT, errorType).ToString() };
                }
                string errorResult = "";
                errorResult += string.Format("Type: '{0}',", errorType);
                errorResult += string.Format("Message: '{0}'", errorMessage);
                return new StringResponse() { Response = ErrorHelper.GenerateError(ErrorType.SERVER_REQUEST_FAILED, errorResult).ToString() };
            }
            catch (Exception e)
            {
                LastConnectionLeaseTimeout = null;
                string errorType = e?.GetType().ToString();
                string errorMessage = e?.Message;
                string errorResult = "";
                errorResult += string.Format("Type: '{0}',", errorType);
                errorResult += string.Format("Message: '{0}'", errorMessage);
                return new StringResponse() { Response = ErrorHelper.GenerateError(ErrorType.SERVER_REQUEST_FAILED, errorResult).ToString() };
            }
        }

        /// <summary>
        /// Gets the general string from the HttpResponseMessage.
        /// </summary>
        /// <returns>The string from http response message.</returns>
        /// <param name="responseMessage">Response message.</param>
        public async Task<string> GetStringFromHttpResponseMessage(HttpResponseMessage responseMessage)
        {
            // A missing response turns into SERVER_RESPONSE_INVALID error text, so callers always
            // get a string to parse.
            if (responseMessage == null)
            {
                return ErrorHelper.GenerateError(ErrorType.SERVER_RESPONSE_INVALID).ToString();
            }
            return await responseMessage.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Checks the for error response.
        /// </summary>
        /// <returns>The for error response.</returns>
        /// <param name="jsonString">Json string.</param>
        public Error GetError(string jsonString)
        {
            // Returns null when the text carries no error. Null text gives SERVER_RESPONSE_INVALID
            // with a no-response detail.
            if (jsonString == null)
            {
                return ErrorHelper.GenerateError(ErrorType.SERVER_RESPONSE_INVALID, "No response returned from server.");
            }
            else if (jsonString == "0")
            {
                // The bare reply "0" counts as no error and is not parsed.
                return null;
            }
            UniversalModel nonvalidatedErrorResponse = null;
            try
            {
                // Any text that will not parse as a UniversalModel, for example an HTML error
                // page, becomes SERVER_RESPONSE_INVALID with a deserialise detail.
                nonvalidatedErrorResponse = JsonConvert.DeserializeObject<UniversalModel>(jsonString);
            }
            catch (Exception)
            {
                return ErrorHelper.GenerateError(ErrorType.SERVER_RESPONSE_INVALID, "Unable to deserialise response from server.");
            }

            // A reply that parses but has no Error, or parses to null, is treated as a success.
            if (nonvalidatedErrorResponse?.Error != null)
            {
                return nonvalidatedErrorResponse.Error;
            }
            return null;
        }

        /// <summary>
        /// Gets the user.
        /// </summary>
        /// <returns>The user.</returns>
        /// <param name="username">Username.</param>
        /// <param name="password">Password.</param>
        public async Task<User> GetUser(string username, string password)
        {
            // Logs in with the given username and password and sends device details along. On
            // success it makes the returned user current and stores the password; on a credential
            // error it clears the password and logs out locally. Blank username or password fields
            // are left out of the form, and the device ID is sent under both "deviceID" and
            // "DeviceID".
            string APIScript = "getUser.php";
            string currAppVersion = null;
            Version currentVersion = App.GetVersion();
            if (currentVersion != null)
            {
                currAppVersion = currentVersion.ToString();
            }
            string deviceOSVersion = CrossDeviceInfo.Current.Version;
            string devicePlatform = CrossDeviceInfo.Current.Platform.ToString();
            string deviceId = CrossDeviceInfo.Current.Id;
            string deviceModel = CrossDeviceInfo.Current.Model;

            MultipartFormDataContent httpContent = new MultipartFormDataContent();
            if (!string.IsNullOrWhiteSpace(username))
            {
                httpContent.Add(new StringContent(username), "username");
            }
            if (!string.IsNullOrWhiteSpace(password))
            {
                httpContent.Add(new StringContent(password), "password");
            }
            httpContent.Add(new StringContent(CrossDeviceInfo.Current.Id), "deviceID");
            httpContent.Add(new StringContent(currAppVersion), "AppVersion");
            httpContent.Add(new StringContent(deviceOSVersion), "OSVersion");
            httpContent.Add(new StringContent(devicePlatform), "OSPlatform");
            httpContent.Add(new StringContent(deviceId), "DeviceID");
            httpContent.Add(new StringContent(deviceModel), "DeviceModel");
            httpContent.Add(new StringContent(AppName), "AppName");

            // autoRetry false keeps a token error from starting a nested RefreshToken; see
            // tokenLock. Because the caller is GetUser, the offline case returns
            // USER_NOT_LOGGED_IN.
            StringResponse response = await PostAsync(APIScript, httpContent, autoRetry: false, forceCache: false, forceOnline: false, TransactionID: null);

            UniversalModel uModel = GetUniversalModel(response.Response);
            User newUser = uModel.User;
            if (uModel.Error == null)
            {
                // Setting CurrentUser stores the user, records it as PreviousUserID, refreshes the
                // Token header and sends UserChangedMessage, all before the credentials are saved.
                CurrentUser = newUser;
                string serverUsername = GetUsername();
                // The comparison is case-sensitive. If the user typed "bob" and the server returns
                // "Bob", the else branch runs: it wipes the store and saves under "bob", which
                // ends up under the same lower-cased key anyway.
                if (username == serverUsername)
                {
                    await ChangePasswordCredential(password);
                }
                else
                {
                    // Wiping first means that only the password of the user who just logged in
                    // stays in the store.
                    await DeleteCredentials();
                    await SaveCredentials(username, password);
                }
            }
            else
            {
                // Only these credential and account errors end the local session. Errors such as
                // timeouts or being offline keep the stored user and password, so a later retry
                // can still log in.
                if (
                    uModel.Error.ID == ErrorType.WRONG_PASSWORD ||
                    uModel.Error.ID == ErrorType.BAD_USER_OR_PASSWORD ||
                    uModel.Error.ID == ErrorType.PASSWORD_NOT_SPECIFIED ||
                    uModel.Error.ID == ErrorType.USERNAME_NOT_SPECIFIED ||
                    uModel.Error.ID == ErrorType.USER_NOT_FOUND ||
                    uModel.Error.ID == ErrorType.TOKEN_NOT_GENERATED ||
                    uModel.Error.ID == ErrorType.ACCOUNT_IS_DISABLED ||
                    uModel.Error.ID == ErrorType.ACCOUNT_IS_LOCKED
                )
                {
                    await DeletePasswordCredential();
                    CurrentUser = null;
                }
                // On failure the caller gets a User that carries only the Error; CurrentUser is
                // unchanged unless the branch above cleared it.
                newUser = new User() { Error = uModel.Error };
            }
            return newUser;
        }

        /// <summary>
        /// Parses reply text into a UniversalModel and never returns null. On success it copies the
        /// raw text into JSONResponse for callers that need fields the model does not map.
        /// callerName is filled in by the compiler and not read here.
        /// </summary>
        public UniversalModel GetUniversalModel(string universalModelString, [System.Runtime.CompilerServices.CallerMemberName] string callerName = "")
        {
            UniversalModel uModel;
            try
            {
                uModel = JsonConvert.DeserializeObject<UniversalModel>(universalModelString);
            }
            catch (Exception)
            {
                // When parsing throws, GetError classifies the text: null text gives the
                // no-response error and unparsable text gives the deserialise error. If GetError
                // finds no error, plain SERVER_RESPONSE_INVALID is used.
                Error detectedError = GetError(universalModelString);
                if (detectedError == null) { detectedError = ErrorHelper.GenerateError(ErrorType.SERVER_RESPONSE_INVALID); }
                uModel = new UniversalModel { Error = detectedError };
            }


            if (uModel != null)
            {
                uModel.JSONResponse = universalModelString;
            }
            else
            {
                // A null parse result, with no exception thrown, also ends as
                // SERVER_RESPONSE_INVALID, so callers can read .Error without a null check.
                uModel = new UniversalModel { Error = ErrorHelper.GenerateError(ErrorType.SERVER_RESPONSE_INVALID) };
            }
            return uModel;
        }

        /// <summary>
        /// Posts the push device token as a single form field. Because the caller's name is
        /// PutDeviceTokenAsync, it reports the offline-feature error when there is no connection.
        /// </summary>
        public async Task<UniversalModel> PutDeviceTokenAsync(string DeviceToken)
        {
            string APIScript = PutDeviceTokenAPI;
            MultipartFormDataContent httpContent = new MultipartFormDataContent();
            httpContent.Add(new StringContent(DeviceToken), "DeviceToken");

            StringResponse response = await PostAsync(APIScript, httpContent);
            return GetUniversalModel(response.Response);

        }

        /// <summary>
        /// Sends the app name given as the argument, which hides the AppName property here. The
        /// version field is sent only when a version is supplied.
        /// </summary>
        public async Task<UniversalModel> GetAppVersion(string AppName, Version currentVersion = null)
        {
            string APIScript = GetAppVersionAPI;
            MultipartFormDataContent httpContent = new MultipartFormDataContent();
            if (currentVersion != null)
            {
                httpContent.Add(new StringContent(currentVersion.ToString()), "appVersion");
            }
            httpContent.Add(new StringContent(AppName), "appName");

            StringResponse response = await PostAsync(APIScript, httpContent, autoRetry: true, forceCache: false, forceOnline: false, TransactionID: null);
            return GetUniversalModel(response.Response);
        }

        /// <summary>
        /// Script names relative to the client's base address. The query-string builders below
        /// append parameters to them, and the resulting string is both the request URL and the
        /// cache key.
        /// </summary>
        private static string GetAllUserCustomersAPI = "getAllUserCustomers.php";
        private static string GetAllEquipmentListAPI = "getAllEquipmentList.php";
        private static string GetAllPotentialCustomersAPI = "getAllPotentialCustomers.php";
        private static string AssignCustomersAPI = "assignCustomers.php";
        private static string GetAllFormElementsAPI = "getAllCheckFormElements.php";
        private static string PutFormResponseAPI = "putCheckFormResponse.php";
        private static string GetEmptyServiceLogAPI = "getEmptyServiceLog.php";
        private static string PutServiceLogAPI = "putServiceLog.php";
        private static string DeleteServiceLogAPI = "deleteServiceLog.php";
        private static string DeleteTaskModelAPI = "deleteTask.php";
        
        private static string PutFileAPI = "putFile.php";
        private static string PutEquipmentTagAPI = "putEquipmentTag.php";
        private static string SubmitServiceLogAPI = "finishSubmittingServiceLog.php";
        private static string PutTaskAPI = "putTask.php";
        private static string PutEquipmentNoteAPI = "putEquipmentNotes.php";
        private static string PutEquipmentAPI = "putEquipment.php";
        private static string PutEquipmentAssignmentAPI = "putEquipmentAssignment.php";
        private static string PutEquipmentSpecificationsAPI = "putEquipmentSpecifications.php";
        private static string PutResourceAPI = "putResource.php";
        private static string PutDeviceTokenAPI = "putDeviceToken.php";
        private static string GetServiceLogTypeAPI = "getServiceLogType.php";
        private static string GetAllCustomerUsersListAPI = "getAllCustomerUsersList.php";

        private static string DeleteSavedCheckFormResponseAPI = "deleteSavedCheckFormResponse.php";
        private static string PutCheckFormPhotoAPI = "putCheckFormPhoto.php";
        private static string SubmitSavedCheckFormResponseAPI = "finishSubmittingCheckFormResponse.php";


        private static string CreateUserAPI = "createAccount.php";
        private static string ResetPasswordAPI = "resetPassword.php";
        private static string ChangePasswordAPI = "changePassword.php";
        private static string GetAppVersionAPI = "getAppVersion.php";

        private static string GetAllTaskTypesAPI = "getAllTaskTypes.php";
        private static string GetAllTaskResultsAPI = "getAllTaskResults.php";

        /// <summary>
        /// Builds the URL for a form's elements. Only formID is always present; the other keys are
        /// added only when set, in a fixed order. For example, FormID 7, EquipmentID 12 and
        /// IsReadOnly true give
        /// getAllCheckFormElements.php?formID=7&amp;equipmentID=12&amp;isReadOnly=1. Since this
        /// string is also the cache key, changing the key order or the formatting makes entries
        /// cached earlier unreachable.
        /// </summary>
        public string GetFormElementsAPIString(FormResponse formResponse)
        { 
            //Equipment Specific, Site Specific, Customer Specific
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            queryString["formID"] = formResponse.FormID.ToString();
            if (formResponse?.UserCustomerID != null) { queryString["userCustomerID"] = formResponse.UserCustomerID.ToString(); }
            if (formResponse?.ID != null) { queryString["formResponseID"] = formResponse.ID.ToString(); }
            if (formResponse?.EquipmentSiteID != null) { queryString["equipmentSiteID"] = formResponse.EquipmentSiteID.ToString(); }
            if (formResponse?.EquipmentID != null) { queryString["equipmentID"] = formResponse.EquipmentID.ToString(); }
            if (formResponse?.CustomerClientID != null) { queryString["customerClientID"] = formResponse?.CustomerClientID.ToString(); }
            if (formResponse?.CustomerJobID != null) { queryString["customerJobID"] = formResponse?.CustomerJobID.ToString(); }
            if (formResponse?.IsReadOnly == true) { queryString["isReadOnly"] = "1"; }
            return $"{GetAllFormElementsAPI}?{queryString}";
        }
        /// <summary>
        /// Offline read: returns whatever GetAllFormElementsAsync last cached for the same URL, or
        /// the cache's error as an error model.
        /// </summary>
        public UniversalModel GetAllFormElements(FormResponse formResponse)
        {
            string APIScript = GetFormElementsAPIString(formResponse);
            string jsonString = StringFromCache(APIScript);
            return GetUniversalModel(jsonString);

        }

        /// <summary>
        /// Posts an empty form; every parameter travels in the query string, and PostAsync caches
        /// the reply under that full URL.
        /// </summary>
        public async Task<UniversalModel> GetAllFormElementsAsync(FormResponse formResponse)
        {
            string APIScript = GetFormElementsAPIString(formResponse);
            MultipartFormDataContent httpContent = new MultipartFormDataContent();

            StringResponse response = await PostAsync(APIScript, httpContent);
            return GetUniversalModel(response.Response);
        }

        #region TaskTypes and TaskResults
        // getAllTaskTypes.php?userCustomerID=23101&equipmentID=27242
        public string GetAllTaskTypesAPIString(long userCustomer_id, long? equipment_id)
        {
            // equipmentID is left out when no equipment is given, so the URL then carries only
            // userCustomerID.
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            queryString["userCustomerID"] = userCustomer_id.ToString();
            if (equipment_id != null) { queryString["equipmentID"] = equipment_id.ToString(); }
            return $"{GetAllTaskTypesAPI}?{queryString}";
        }

        /// <summary>
        /// Reads the cache entry that GetAllTaskTypesAsync writes; both build their URL with
        /// GetAllTaskTypesAPIString, so the keys match.
        /// </summary>
        public UniversalModel GetAllTaskTypes(long userCustomer_id, long? equipment_id)
        {
            string APIScript = GetAllTaskTypesAPIString(userCustomer_id, equipment_id);
            string jsonString = StringFromCache(APIScript);
            return GetUniversalModel(jsonString);
        }

        public async Task<UniversalModel> GetAllTaskTypesAsync(long userCustomer_id, long? equipment_id)
        {
            string APIScript = GetAllTaskTypesAPIString(userCustomer_id, equipment_id);
            // Post Arguments are Supported
            MultipartFormDataContent httpContent = new MultipartFormDataContent();
            StringResponse response = await PostAsync(APIScript, httpContent);
            return GetUniversalModel(response.Response);
        }

        /// <summary>
        /// Task results depend only on the user-customer; the URL has the single userCustomerID
        /// key.
        /// </summary>
        public string GetAllTaskResultsAPIString(long userCustomer_id)
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            queryString["userCustomerID"] = userCustomer_id.ToString();
            return $"{GetAllTaskResultsAPI}?{queryString}";
        }

        /// <summary>
        /// Cached counterpart of GetAllTaskResultsAsync, keyed by the same URL.
        /// </summary>
        public UniversalModel GetAllTaskResults(long userCustomer_id)
        {
            string APIScript = GetAllTaskResultsAPIString(userCustomer_id);
            string jsonString = StringFromCache(APIScript);
            return GetUniversalModel(jsonString);
        }

        public async Task<UniversalModel> GetAllTaskResultsAsync(long userCustomer_id)
        {
            string APIScript = GetAllTaskResultsAPIString(userCustomer_id);
            // Post Arguments are Supported
            MultipartFormDataContent httpContent = new MultipartFormDataContent();

            StringResponse response = await PostAsync(APIScript, httpContent);
            return GetUniversalModel(response.Response);
        }
        #endregion TaskTypes and TaskResults

        #region ManageAccounts

        /// <summary>
        /// Blank fields are left out of the form rather than sent empty. Matching the two passwords
        /// is left to the server, which reports it as an error in the reply.
        /// </summary>
        public async Task<UniversalModel> CreateAccount(
            string firstName,
            string lastName,
            string newUsername,
            string newPassword,
            string retypePassword)
        {
            string APIScript = CreateUserAPI;

            MultipartFormDataContent httpContent = new MultipartFormDataContent();
            if (!string.IsNullOrWhiteSpace(firstName))
            {
                httpContent.Add(new StringContent(firstName), "firstName");
            }
            if (!string.IsNullOrWhiteSpace(lastName))
            {
                httpContent.Add(new StringContent(lastName), "lastName");
            }
            if (!string.IsNullOrWhiteSpace(newUsername))
            {
                httpContent.Add(new StringContent(newUsername), "newUsername");
            }
            if (!string.IsNullOrWhiteSpace(newPassword))
            {
                httpContent.Add(new StringContent(newPassword), "newPassword");
            }
            if (!string.IsNullOrWhiteSpace(retypePassword))
            {
                httpContent.Add(new StringContent(retypePassword), "retypePassword");
            }


            StringResponse response = await PostAsync(APIScript, httpContent);
            return GetUniversalModel(response.Response);
        }
        public async Task<UniversalModel> ResetPassword(
            string username)
        {
            // Unlike the other account calls, this one is a GET with the username in the query
            // string. Its reply is also cached under that URL by GetAsync.
            string APIScript = ResetPasswordAPI;
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            queryString["username"] = username;
            string getAPIScript = $"{APIScript}?{queryString}";

            StringResponse response = await GetAsync(getAPIScript);
            return GetUniversalModel(response.Response);
        }
        /// <summary>
        /// Sends the current password under "password" along with the new one and its retype. Blank
        /// values are left out of the form.
        /// </summary>
        public async Task<UniversalModel> ChangePassword(
            string currentPassword,
            string newPassword,
            string newPasswordRetyped)
        {
            string APIScript = ChangePasswordAPI;

            MultipartFormDataContent httpContent = new MultipartFormDataContent();
            if (!string.IsNullOrWhiteSpace(currentPassword))
            {
                httpContent.Add(new StringContent(currentPassword), "password");
            }
            if (!string.IsNullOrWhiteSpace(newPassword))
            {
                httpContent.Add(new StringContent(newPassword), "newPassword");
            }
            if (!string.IsNullOrWhiteSpace(newPasswordRetyped))
            {
                httpContent.Add(new StringContent(newPasswordRetyped), "retypePassword");
            }


            StringResponse response = await PostAsync(APIScript, httpContent);
            UniversalModel universalModel = GetUniversalModel(response.Response);
            // Only when the server accepts the change is the stored password replaced, so a
            // rejected change keeps the old password for RefreshToken.
            if (universalModel.Error == null)
            {
                await ChangePasswordCredential(newPassword);
            }

            return universalModel;
        }
        #endregion ManageAccounts

        /// <summary>
        /// Returns the cached page for the URL; the user argument is not used, since the cache
        /// lookup uses CurrentUser.
        /// </summary>
        public UniversalModel GetPageEntity(User user, string newPageUrl)
        {
            string APIScript = newPageUrl;
            string jsonString = StringFromCache(APIScript);
            return GetUniversalModel(jsonString);
        }

        /// <summary>
        /// Fetches a page by posting an empty form to the URL, which PostAsync also caches. The
        /// page's entity groups are then handed to the cache manager; the chain passes null when
        /// the reply has no groups.
        /// </summary>
        public async Task<UniversalModel> GetPageEntityAsync(User user, string newPageUrl)
        {
            CacheManager cacheManager = new CacheManager();
            string APIScript = newPageUrl;
            // Post Arguments are Supported
            MultipartFormDataContent httpContent = new MultipartFormDataContent();
            StringResponse response = await PostAsync(APIScript, httpContent);
            UniversalModel uModel = GetUniversalModel(response.Response);

            cacheManager.UpdateAllPageEntitiesCacheItemCachable(CurrentUser, uModel?.AllPageEntities?.AllGroups);
            return uModel;
        }

        /// <summary>
        /// Follows server redirects and returns every model fetched, first to last. getCounter is
        /// incremented after each fetch and the loop breaks once it passes 5, so at most six pages
        /// are fetched: the first plus five redirects. A page that redirects to itself therefore
        /// stops after six entries.
        /// </summary>
        public async Task<List<UniversalModel>> GetPageEntityWithRedirectsAsync(string newPageUrl)
        {
            List<UniversalModel> universalModels = new List<UniversalModel>();
            int getCounter = 0;
            UniversalModel uModel;
            string newUrl = newPageUrl;
            do
            {
                uModel = await GetPageEntityAsync(CurrentUser, newUrl);
                universalModels.Add(uModel);
                getCounter++;

                if (getCounter > 5)
                {
                    break;
                }
                if (!string.IsNullOrWhiteSpace(uModel.Redirect))
                {
                    newUrl = uModel.Redirect;
                }
                else
                {
                    newUrl = null;
                }
            } while (!(string.IsNullOrWhiteSpace(newUrl)));
            return universalModels;
        }

        /// <summary>
        /// Same redirect walk as the Async version, but each step reads the cache, so it only
        /// follows redirects whose targets were cached before.
        /// </summary>
        public List<UniversalModel> GetPageEntityWithRedirects(string newPageUrl)
        {
            List<UniversalModel> universalModels = new List<UniversalModel>();
            int getCounter = 0;
            UniversalModel uModel;
            string newUrl = newPageUrl;
            do
            {
                uModel = GetPageEntity(CurrentUser, newUrl);
                universalModels.Add(uModel);
                getCounter++;

                if (getCounter > 5)
                {
                    break;
                }
                if (!string.IsNullOrWhiteSpace(uModel.Redirect))
                {
                    newUrl = uModel.Redirect;
                }
                else
                {
                    newUrl = null;
                }
            } while (!(string.IsNullOrWhiteSpace(newUrl)));
            return universalModels;
        }

        /// <summary>
        /// Unlike the form-elements URL, this one omits formResponseID and isReadOnly; the same
        /// optional keys are added only when set.
        /// </summary>
        public string PutFormResponseAPIString(FormResponse formResponse)
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            queryString["formID"] = formResponse.FormID.ToString();
            if (formResponse?.UserCustomerID != null) { queryString["userCustomerID"] = formResponse.UserCustomerID.ToString(); }
            if (formResponse?.EquipmentSiteID != null) { queryString["equipmentSiteID"] = formResponse.EquipmentSiteID.ToString(); }
            if (formResponse?.EquipmentID != null) { queryString["equipmentID"] = formResponse.EquipmentID.ToString(); }
            if (formResponse?.CustomerClientID != null) { queryString["customerClientID"] = formResponse.CustomerClientID.ToString(); }
            if (formResponse?.CustomerJobID != null) { queryString["customerJobID"] = formResponse.CustomerJobID.ToString(); }
            return $"{PutFormResponseAPI}?{queryString}";
        }

        /// <summary>
        /// Sends the response as JSON in the "formResponse" field, wrapped under a "FormResponse"
        /// key. TransactionID goes to PostAsync as a content header.
        /// </summary>
        public async Task<UniversalModel> PutFormResponse(FormResponse formResponse, string TransactionID = null)
        {
            string APIScript = PutFormResponseAPIString(formResponse);
            JObject formResponseForm = JObject.FromObject(formResponse);
            // For a response not yet presubmitted, the "responseData" property of the serialized
            // object is replaced with the filtered data. If the object has no property by that
            // name, the indexer adds one.
            if (!formResponse.IsPresubmitted)
            {
                JArray requestBodyFilterData = JArray.FromObject(formResponse.ResponseDataFiltered);
                formResponseForm["responseData"] = requestBodyFilterData;
            }
            var requestBody = new Dictionary<string, Object> { { "FormResponse", formResponseForm } };

            MultipartFormDataContent httpContent = new MultipartFormDataContent();
            httpContent.Add(new StringContent(JsonConvert.SerializeObject(requestBody)), "formResponse");

            StringResponse response = await PostAsync(APIScript, httpContent, TransactionID: TransactionID);
            return GetUniversalModel(response.Response);
        }


        /// <summary>
        /// Submitting a saved response needs only its ID in the query string.
        /// </summary>
        public string SubmitSavedCheckFormResponseAPIString(int formReponseID)
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            queryString["formResponseID"] = formReponseID.ToString();
            return $"{SubmitSavedCheckFormResponseAPI}?{queryString}";
        }

        /// <summary>
        /// Posts an empty form; the response ID in the URL selects what the server finishes
        /// submitting.
        /// </summary>
        public async Task<UniversalModel> SubmitSavedCheckFormResponse(int formReponseID, string TransactionID = null)
        {
            string APIScript = SubmitSavedCheckFormResponseAPIString(formReponseID);

            MultipartFormDataContent httpContent = new MultipartFormDataContent();

            StringResponse response = await PostAsync(APIScript, httpContent, TransactionID: TransactionID);
            return GetUniversalModel(response.Response);
        }

        /// <summary>
        /// Both keys are always written, whatever their values.
        /// </summary>
        public string PutCheckFormPhotoAPIString(FormResponse formResponse)
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            queryString["userCustomerID"] = formResponse.UserCustomerID.ToString();
            queryString["formResponseID"] = formResponse.ID.ToString();
            return $"{PutCheckFormPhotoAPI}?{queryString}";
        }

        public async Task<UniversalModel> PutCheckFormPhoto(FormResponse formResponse, FormResponseData formResponseData, PhotoRecord photoRecord, string TransactionID = null)
        {
            string APIScript = PutCheckFormPhotoAPIString(formResponse);

            MultipartFormDataContent httpContent = new MultipartFormDataContent();

            // The form response builds the photo's multipart content; its result replaces the
            // empty content created above.
            httpContent = await formResponse.GetPhotoRecordDataContent(formResponseData, photoRecord, httpContent);
            StringResponse response = await PostAsync(APIScript, httpContent, TransactionID: TransactionID);
            return GetUniversalModel(response.Response);
        }

        public string DeleteSavedCheckFormResponseAPIString(FormResponse formResponse)
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            queryString["formResponseID"] = formResponse.ID.ToString();
            return $"{DeleteSavedCheckFormResponseAPI}?{queryString}";
        }

        /// <summary>
        /// Sends the whole response as JSON under a "FormResponse" key, besides its ID in the query
        /// string. Offline, this caller reports the offline-feature error.
        /// </summary>
        public async Task<UniversalModel> DeleteSavedCheckFormResponse(FormResponse formResponse)
        {
            string APIScript = DeleteSavedCheckFormResponseAPIString(formResponse);

            var requestBody = new Dictionary<string, Object> { { "FormResponse", formResponse } };

            MultipartFormDataContent httpContent = new MultipartFormDataContent();
            httpContent.Add(new StringContent(JsonConvert.SerializeObject(requestBody)), "formResponse");

            StringResponse response = await PostAsync(APIScript, httpContent);
            return GetUniversalModel(response.Response);
        }

        /// <summary>
        /// The cache key is the bare script name with no "?", matching the URL that
        /// GetAllUserCustomersAsync posts to.
        /// </summary>
        public UniversalModel GetAllUserCustomers()
        {
            string jsonString = StringFromCache(GetAllUserCustomersAPI);
            return GetUniversalModel(jsonString);
        }

        public async Task<UniversalModel> GetAllUserCustomersAsync()
        {
            string APIScript = GetAllUserCustomersAPI;
            MultipartFormDataContent httpContent = new MultipartFormDataContent();

            StringResponse response = await PostAsync(APIScript, httpContent);
            return GetUniversalModel(response.Response);
        }

        /// <summary>
        /// Equipment lists are per user-customer; that ID is the single query key.
        /// </summary>
        public string GetAllEquipmentListAPIString(long user_customer_id)
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            queryString["userCustomerID"] = user_customer_id.ToString();
            return $"{GetAllEquipmentListAPI}?{queryString}";
        }

        /// <summary>
        /// Cached counterpart of GetAllEquipmentListAsync, keyed by the same URL.
        /// </summary>
        public UniversalModel GetAllEquipmentList(long user_customer_id)
        {
            string APIScript = GetAllEquipmentListAPIString(user_customer_id);
            string jsonString = StringFromCache(APIScript);
            return GetUniversalModel(jsonString);
        }

        public async Task<UniversalModel> GetAllEquipmentListAsync(long user_customer_id)
        {
            string APIScript = GetAllEquipmentListAPIString(user_customer_id);
            MultipartFormDataContent httpContent = new MultipartFormDataContent();

            StringResponse response = await PostAsync(APIScript, httpContent);
            return GetUniversalModel(response.Response);
        }

        /// <summary>
        /// Lists the users of a customer; customerID is the single query key.
        /// </summary>
        public string GetAllCustomerUsersListAPIString(long customer_id)
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            queryString["customerID"] = customer_id.ToString();
            return $"{GetAllCustomerUsersListAPI}?{queryString}";
        }

        /// <summary>
        /// Cached counterpart of GetAllCustomerUsersListAsync, keyed by the same URL.
        /// </summary>
        public UniversalModel GetAllCustomerUsersList(long customer_id)
        {
            string APIScript = GetAllCustomerUsersListAPIString(customer_id);
            string jsonString = StringFromCache(APIScript);
            return GetUniversalModel(jsonString);
        }

        public async Task<UniversalModel> GetAllCustomerUsersListAsync(long customer_id)
        {
            string APIScript = GetAllCustomerUsersListAPIString(customer_id);
            MultipartFormDataContent httpContent = new MultipartFormDataContent();

            StringResponse response = await PostAsync(APIScript, httpContent);
            return GetUniversalModel(response.Response);
        }

        /// <summary>
        /// All four IDs are always written, in this order, so the sync and Async empty-log calls
        /// share one cache key.
        /// </summary>
        public string GetEmptyServiceLogAPIString(
            long serviceLogType_id,
            long customer_id,
            long userCustomer_id,
            long equipment_id)
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            queryString["serviceLogTypeID"] = serviceLogType_id.ToString();
            queryString["customerID"] = customer_id.ToString();
            queryString["userCustomerID"] = userCustomer_id.ToString();
            queryString["equipmentID"] = equipment_id.ToString();
            return $"{GetEmptyServiceLogAPI}?{queryString}";
        }

        /// <summary>
        /// Returns the cached blank service log for these four IDs, as last fetched by
        /// GetEmptyServiceLogAsync.
        /// </summary>
        public UniversalModel GetEmptyServiceLog(
            long serviceLogType_id,
            long customer_id,
            long userCustomer_id,
            long equipment_id)
        {
            string APIScript = GetEmptyServiceLogAPIString(
                serviceLogType_id,
                customer_id,
                userCustomer_id,
                equipment_id);
            string jsonString = StringFromCache(APIScript);
            return GetUniversalModel(jsonString);
        }

        /// <summary>
        /// Posts an empty form; the four IDs in the query string pick the blank log, and the reply
        /// is cached under that URL.
        /// </summary>
        public async Task<UniversalModel> GetEmptyServiceLogAsync(
            long serviceLogType_id,
            long customer_id,
            long userCustomer_id,
            long equipment_id)
        {
            string APIScript = GetEmptyServiceLogAPIString(
                serviceLogType_id,
                customer_id,
                userCustomer_id,
                equipment_id);
            // Post Arguments are Supported
            MultipartFormDataContent httpContent = new MultipartFormDataContent();

            StringResponse response = await PostAsync(APIScript, httpContent);
            return GetUniversalModel(response.Response);

        }

        /// <summary>
        /// The service log type ID is the single query key.
        /// </summary>
        public string GetServiceLogTypeAPIString(long serviceLogType_id)
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            queryString["serviceLogTypeID"] = serviceLogType_id.ToString();
            return $"{GetServiceLogTypeAPI}?{queryString}";
        }

        /// <summary>
        /// Cached counterpart of GetServiceLogTypeAsync, keyed by the same URL.
        /// </summary>
        public UniversalModel GetServiceLogType(long serviceLogType_id)
        {
            string APIScript = GetServiceLogTypeAPIString(serviceLogType_id);
            string jsonString = StringFromCache(APIScript);
            return GetUniversalModel(jsonString);
        }

        public async Task<UniversalModel> GetServiceLogTypeAsync(long serviceLogType_id)
        {
            string APIScript = GetServiceLogTypeAPIString(serviceLogType_id);
            // Post Arguments are Supported
            MultipartFormDataContent httpContent = new MultipartFormDataContent();

            StringResponse response = await PostAsync(APIScript, httpContent);
            return GetUniversalModel(response.Response);
        }

        /// <summary>
        /// Each key is added only when present. With neither the editing user-customer nor the
        /// equipment set, the result is "putServiceLog.php?" with an empty query.
        /// </summary>
        public string GetPutServiceLogAPIString(
            ServiceLog serviceLog)
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            if (serviceLog?.EditingUserCustomer?.ID != null) { queryString["userCustomerID"] = serviceLog.EditingUserCustomer.ID.ToString(); }
            if (serviceLog?.EquipmentID != null) { queryString["equipmentID"] = serviceLog.EquipmentID.ToString(); }
            return $"{PutServiceLogAPI}?{queryString}";
        }
        /// <summary>
        /// The log is serialized under a "ServiceLog" key into the "serviceLog" form field.
        /// </summary>
        public async Task<UniversalModel> PutServiceLog(
            ServiceLog serviceLog,
            string TransactionID = null)
        {
            string APIScript = GetPutServiceLogAPIString(serviceLog);

            var requestBody = new Dictionary<String, Object> { { "ServiceLog", serviceLog } };
            MultipartFormDataContent httpContent = new MultipartFormDataContent();
            httpContent.Add(new StringContent(JsonConvert.SerializeObject(requestBody)), "serviceLog");
            StringResponse response = await PostAsync(APIScript, httpContent, TransactionID: TransactionID);
            return GetUniversalModel(response.Response);
        }

        /// <summary>
        /// The service log ID is the single query key for finishing a submission.
        /// </summary>
        public string SubmitServiceLogAPIString(long serviceLogID)
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            queryString["serviceLogID"] = serviceLogID.ToString();
            return $"{SubmitServiceLogAPI}?{queryString}";
        }

        /// <summary>
        /// Posts an empty form; the ID in the URL selects the log whose submission the server
        /// completes.
        /// </summary>
        public async Task<UniversalModel> SubmitServiceLog(long serviceLogID, string TransactionID = null)
        {
            string APIScript = SubmitServiceLogAPIString(serviceLogID);

            MultipartFormDataContent httpContent = new MultipartFormDataContent();

            StringResponse response = await PostAsync(APIScript, httpContent, TransactionID: TransactionID);
            return GetUniversalModel(response.Response);
        }

        /// <summary>
        /// Only the log's ID is sent; it goes in the query string.
        /// </summary>
        public string DeleteServiceLogAPIString(ServiceLog serviceLog)
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            queryString["serviceLogID"] = serviceLog.ID.ToString();
            return $"{DeleteServiceLogAPI}?{queryString}";
        }

        /// <summary>
        /// Offline, this caller reports the offline-feature error, as set in PostAsync's switch.
        /// </summary>
        public async Task<UniversalModel> DeleteServiceLog(ServiceLog serviceLog)
        {
            string APIScript = DeleteServiceLogAPIString(serviceLog);

            MultipartFormDataContent httpContent = new MultipartFormDataContent();

            StringResponse response = await PostAsync(APIScript, httpContent);
            return GetUniversalModel(response.Response);
        }
        /// <summary>
        /// The collection is always empty here, so this always returns "putEquipmentNotes.php?"
        /// with a trailing question mark.
        /// </summary>
        public string PutEquipmentNoteAPIString()
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            return $"{PutEquipmentNoteAPI}?{queryString}";
        }
        /// <summary>
        /// The note is serialized under an "EquipmentNotes" key into the "equipmentNotes" form
        /// field.
        /// </summary>
        public async Task<UniversalModel> PutEquipmentNote(
            EquipmentNote equipmentNote,
            string TransactionID = null)
        {
            string APIScript = PutEquipmentNoteAPIString();
            var requestBody = new Dictionary<String, Object> { { "EquipmentNotes", equipmentNote } };

            MultipartFormDataContent httpContent = new MultipartFormDataContent();
            httpContent.Add(new StringContent(JsonConvert.SerializeObject(requestBody)), "equipmentNotes");

            StringResponse response = await PostAsync(APIScript, httpContent, TransactionID: TransactionID);
            return GetUniversalModel(response.Response);
        }

        /// <summary>
        /// Same optional keys as the service-log URL, taken from the task model.
        /// </summary>
        public string PutTaskAPIString(
            TaskModel taskModel)
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            if (taskModel?.EditingUserCustomer?.ID != null) { queryString["userCustomerID"] = taskModel.EditingUserCustomer.ID.ToString(); }
            if (taskModel?.EquipmentID != null) { queryString["equipmentID"] = taskModel.EquipmentID.ToString(); }
            return $"{PutTaskAPI}?{queryString}";
        }
        /// <summary>
        /// The task is serialized under a "Task" key into the "task" form field. The named
        /// arguments passed to PostAsync are the same as its defaults.
        /// </summary>
        public async Task<UniversalModel> PutTask(
            TaskModel taskModel,
            string TransactionID = null)
        {
            string APIScript = PutTaskAPIString(taskModel);

            var requestBody = new Dictionary<String, Object> { { "Task", taskModel } };
            MultipartFormDataContent httpContent = new MultipartFormDataContent();

            httpContent.Add(new StringContent(JsonConvert.SerializeObject(requestBody)), "task");
            StringResponse response = await PostAsync(APIScript, httpContent, autoRetry: true, forceCache: false, forceOnline: false, TransactionID: TransactionID);
            return GetUniversalModel(response.Response);
        }

        /// <summary>
        /// Deleting a task needs only its ID in the query string.
        /// </summary>
        public string DeleteTaskModelAPIString(TaskModel taskModel)
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            queryString["taskID"] = taskModel.ID.ToString();
            return $"{DeleteTaskModelAPI}?{queryString}";
        }

        /// <summary>
        /// Posts an empty form to the delete URL; offline, this caller reports the offline-feature
        /// error.
        /// </summary>
        public async Task<UniversalModel> DeleteTaskModel(TaskModel taskModel)
        {
            string APIScript = DeleteTaskModelAPIString(taskModel);

            MultipartFormDataContent httpContent = new MultipartFormDataContent();

            StringResponse response = await PostAsync(APIScript, httpContent);
            return GetUniversalModel(response.Response);
        }

        /// <summary>
        /// customerID is added only when the record has one; otherwise the URL ends in a bare "?".
        /// </summary>
        public string PutFileAPIString(FileRecord fileRecord)
        {
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            if (fileRecord.CustomerID != null)
            {
                queryString["customerID"] = fileRecord.CustomerID.ToString();
            }
            return $"{PutFileAPI}?{queryString}";
        }

        public async Task<UniversalModel> PutFile(
            FileRecord fileRecord,
            string TransactionID = null)
        {
            string APIScript = PutFileAPIString(fileRecord);
            // The file is opened before PostAsync's try block, so a missing or locked file throws
            // to the caller instead of becoming error text. The stream stays open until the
            // awaited post has finished, because the await is inside the using block.
            using (FileStream fileStream = File.Open(fileRecord.FullURL, FileMode.Open))
            {
                ProgressableStreamContent content = new ProgressableStreamContent(fileStream);

                // The file goes as a single form part named "file", with the record's file name
                // and a generic binary content type.
                content.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "file", FileName = fileRecord.Filename };
                content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                MultipartFormDataContent httpContent = new MultipartFormDataContent();
                httpContent.Add(content);

                StringResponse response = await PostAsync(APIScript, httpContent, TransactionID: TransactionID);
                return GetUniversalModel(response.Response);
            }

        }

        /// <summary>
        /// Cache key is the bare script name, matching GetAllPotentialCustomersAsync.
        /// </summary>
        public UniversalModel GetAllPotentialCustomers()
        {
            string jsonString = StringFromCache(GetAllPotentialCustomersAPI);
            return GetUniversalModel(jsonString);
        }

        /// <summary>
        /// Posts an empty form; the reply is cached under the bare script name read by
        /// GetAllPotentialCustomers.
        /// </summary>
        public async Task<UniversalModel> GetAllPotentialCustomersAsync()
        {
            string APIScript = GetAllPotentialCustomersAPI;
            MultipartFormDataContent httpContent = new MultipartFormDataContent();

            StringResponse response = await PostAsync(APIScript, httpContent);
            return GetUniversalModel(response.Response);
        }

        /// <summary>
        /// The whole list is sent as JSON in one field. A new customer name is added only when one
        /// is given.
        /// </summary>
        public async Task<UniversalModel> AssignCustomersAsync(List<PotentialCustomer> assignCustomers, string newCustomer = null)
        {
            string APIScript = AssignCustomersAPI;

            MultipartFormDataContent httpContent = new MultipartFormDataContent();
            httpContent.Add(new StringContent(JsonConvert.SerializeObject(assignCustomers)), "assignCustomers");
            if (newCustomer != null)
            {
                httpContent.Add(new StringContent(newCustomer), "newCustomerName");
            }
            StringResponse response = await PostAsync(APIScript, httpContent);
            return GetUniversalModel(response.Response);
        }

        /// <summary>
        /// Like the other Put methods, it wraps the object under a fixed key, sends it as JSON in
        /// one form field and forwards TransactionID.
        /// </summary>
        public async Task<UniversalModel> PutEquipmentTag(
            EquipmentTag equipmentTag,
            string TransactionID = null)
        {
            string APIScript = PutEquipmentTagAPI;

            var requestBody = new Dictionary<String, Object> { { "EquipmentTag", equipmentTag } };
            MultipartFormDataContent httpContent = new MultipartFormDataContent();
            httpContent.Add(new StringContent(JsonConvert.SerializeObject(requestBody)), "equipmentTag");
            StringResponse response = await PostAsync(APIScript, httpContent, TransactionID: TransactionID);
            return GetUniversalModel(response.Response);
  
        }
        /// <summary>
        /// The equipment is serialized under an "Equipment" key into the "equipment" form field.
        /// </summary>
        public async Task<UniversalModel> PutEquipment(
            Equipment equipment,
            string TransactionID = null)
        {
            string APIScript = PutEquipmentAPI;

            var requestBody = new Dictionary<String, Object> { { "Equipment", equipment } };
            MultipartFormDataContent httpContent = new MultipartFormDataContent();
            httpContent.Add(new StringContent(JsonConvert.SerializeObject(requestBody)), "equipment");
            StringResponse response = await PostAsync(APIScript, httpContent, TransactionID: TransactionID);
            return GetUniversalModel(response.Response);
        }
        /// <summary>
        /// Serialized under an "EquipmentAssignment" key into the "equipmentAssignment" form field.
        /// </summary>
        public async Task<UniversalModel> PutEquipmentAssignment(
            EquipmentAssignment equipmentAssignment,
            string TransactionID = null)
        {
            string APIScript = PutEquipmentAssignmentAPI;

            var requestBody = new Dictionary<String, Object> { { "EquipmentAssignment", equipmentAssignment } };
            MultipartFormDataContent httpContent = new MultipartFormDataContent();
            httpContent.Add(new StringContent(JsonConvert.SerializeObject(requestBody)), "equipmentAssignment");
            StringResponse response = await PostAsync(APIScript, httpContent, TransactionID: TransactionID);
            return GetUniversalModel(response.Response);
        }
        /// <summary>
        /// Serialized under an "EquipmentSpecifications" key into the "equipmentSpecifications"
        /// form field.
        /// </summary>
        public async Task<UniversalModel> PutEquipmentSpecifications(
            EquipmentSpecifications equipmentSpecifications,
            string TransactionID = null)
        {
            string APIScript = PutEquipmentSpecificationsAPI;

            var requestBody = new Dictionary<String, Object> { { "EquipmentSpecifications", equipmentSpecifications } };
            MultipartFormDataContent httpContent = new MultipartFormDataContent();
            httpContent.Add(new StringContent(JsonConvert.SerializeObject(requestBody)), "equipmentSpecifications");
            StringResponse response = await PostAsync(APIScript, httpContent, TransactionID: TransactionID);
            return GetUniversalModel(response.Response);
        }
        /// <summary>
        /// The resource model is serialized under a "Resource" key into the "resource" form field.
        /// </summary>
        public async Task<UniversalModel> PutResource(
            ResourceModel resourceModel,
            string TransactionID = null)
        {
            string APIScript = PutResourceAPI;

            var requestBody = new Dictionary<String, Object> { { "Resource", resourceModel } };
            MultipartFormDataContent httpContent = new MultipartFormDataContent();
            httpContent.Add(new StringContent(JsonConvert.SerializeObject(requestBody)), "resource");
            StringResponse response = await PostAsync(APIScript, httpContent, TransactionID: TransactionID);
            return GetUniversalModel(response.Response);
        }
        #endregion methods

        #region recursiveRequests
        /// <summary>
        /// True from StartRecursiveRequests until StopRecursiveRequests clears the task; it
        /// describes this instance only.
        /// </summary>
        public Boolean RecursiveTaskRunning { get { return (recursiveTask != null); } }
        private Task<bool> recursiveTask = null;
        /// <summary>
        /// Its token is passed down the crawl; StopRecursiveRequests cancels it and sets it to
        /// null, and that null is the signal that nothing is running.
        /// </summary>
        private CancellationTokenSource recursiveTaskCancel = null;
        private EventHandler<ConnectivityChangedEventArgs> recursiveConnectivityChanged;
        /// <summary>
        /// Starts a background crawl from baseURL and returns at once. It records the start in
        /// Settings and attaches a connectivity handler. There is no guard against a crawl already
        /// running; a second call replaces the task, the cancel source and the handler.
        /// </summary>
        public bool StartRecursiveRequests(string baseURL)
        {
            // One visited set for the whole crawl, so every URL is fetched at most once per run.
            var visitedURLs = new ConcurrentDictionary<string, bool>();
            var state = new NavigationStateModel();
            
            recursiveTaskCancel = new CancellationTokenSource();
            Settings.CacheUpdateTaskStatus = "Running";
            Settings.CacheUpdateTaskLastStarted = DateTime.Now;
            // The crawl runs synchronously until its first await, then carries on in the
            // background while this method returns.
            recursiveTask = RecursiveRequests(baseURL, state, visitedURLs, recursiveTaskCancel.Token);

            // Listeners get a new instance, not this one, so they should read the Settings status
            // values rather than the sender's RecursiveTaskRunning.
            MessagingCenter.Send(new SessionManager(), "RecursiveRequestsChanged");
            // Awaiting prevTask rethrows a fault or cancellation, so only a crawl that completes
            // normally reaches the "Finished" stop. After a manual stop the call is a no-op and
            // the earlier reason stays.
            recursiveTask.ContinueWith(async (prevTask) => {
                await prevTask;
                StopRecursiveRequests("Finished");
                return;
            });

            // The last start's handler is replaced by this one. It acts only while recursiveTask is
            // set. Without cellular permission, the run stops as soon as WiFi is not among the
            // connection profiles.
            Connectivity.ConnectivityChanged -= recursiveConnectivityChanged;
            recursiveConnectivityChanged = (sender, args) =>
            {
                if (recursiveTask != null)
                {
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        StopRecursiveRequests("Internet connection lost");
                    }
                    else if (!Settings.CacheDownloadOverCellular && !Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                    {
                        StopRecursiveRequests("WiFi connection lost");
                    }
                }
            };
            Connectivity.ConnectivityChanged += recursiveConnectivityChanged;

            return true;
        }
        /// <summary>
        /// Returns false when no crawl is running, so repeated calls keep the first reason.
        /// Otherwise it records the reason and finish time in Settings and notifies listeners.
        /// </summary>
        public bool StopRecursiveRequests(string reason)
        {
            if (recursiveTaskCancel == null) { return false; }
            // Cancellation is checked only when each RecursiveRequests call begins, so a page
            // request already in flight still completes.
            recursiveTaskCancel.Cancel();
            recursiveTask = null;
            recursiveTaskCancel = null;
            Settings.CacheUpdateTaskStatus = reason;
            Settings.CacheUpdateTaskLastFinished = DateTime.Now;
            MessagingCenter.Send(new SessionManager(), "RecursiveRequestsChanged");
            return true;
        }
        /// <summary>
        /// Depth-first crawl step. It fetches a page (which caches it), updates the navigation
        /// state, and follows a redirect first. It then queues icon downloads, recurses into
        /// cachable child URLs and refreshes form elements. It returns false when the URL was
        /// already visited or the state update yields null.
        /// </summary>
        public async Task<bool> RecursiveRequests(string URL, NavigationStateModel state, ConcurrentDictionary<string, bool> visitedURLs, CancellationToken cancellationToken)
        {
            // Throws OperationCanceledException once StopRecursiveRequests has run; this ends the
            // whole crawl, since no caller in the chain catches it.
            cancellationToken.ThrowIfCancellationRequested();
            if (visitedURLs.ContainsKey(URL))
            {
                return false;
            }

            UniversalModel uModel = await GetPageEntityAsync(CurrentUser, URL);
            // The URL is marked only after the fetch; this happens before recursion, so a child
            // link back to this page is skipped.
            visitedURLs[URL] = true;
            // The progress count shown to the user is the size of the visited set, form-element
            // URLs included.
            Settings.CacheUpdateItemsDownloaded = visitedURLs.Count;
            MessagingCenter.Send(new SessionManager(), "RecursiveRequestsChanged");
            // The new state is passed to the children, so each child sees the state after its
            // parent's page.
            state = NavigationStateModel.UpdateState(uModel, state);

            if (state == null)
            {
                return false;
            }
            // The redirect target is crawled before this page's own groups, with the same visited
            // set; a target already seen returns at once.
            if (state.IsRedirect)
            {
                await RecursiveRequests(state.URL, state, visitedURLs, cancellationToken);
            }
            
            // Here we Download or Collects URLs to be downloaded
            if (state?.DynamicPageEntity?.AllGroups != null) {
                foreach (var dynamicEntityGroup in state.DynamicPageEntity.AllGroups) {
                    foreach (var dynamicEntity in dynamicEntityGroup) {
                        // Download each of the Icons
                        if (!string.IsNullOrEmpty(dynamicEntity.LeftIcon))
                        {
                            // Icons are queued at the lowest priority and not awaited, so the
                            // crawl does not wait for images.
                            ImageService.Instance.LoadUrl(dynamicEntity.LeftIcon).WithPriority(FFImageLoading.Work.LoadingPriority.Lowest).DownloadOnly();
                        }
                        if (!string.IsNullOrEmpty(dynamicEntity.RightIcon))
                        {
                            ImageService.Instance.LoadUrl(dynamicEntity.RightIcon).WithPriority(FFImageLoading.Work.LoadingPriority.Lowest).DownloadOnly();
                        }
                        
                        // If we have an URL Attached then we recurse if it is required to be cached.
                        if (!string.IsNullOrWhiteSpace(dynamicEntity.URL))
                        {
                            var cacheItem = (new CacheManager()).GetCacheItem(CurrentUser, dynamicEntity.URL);
                            // True when nothing is cached for the URL, or its cache entry carries
                            // no error or some error other than the two not-cached errors; in
                            // effect, a copy already exists or the state is unknown.
                            bool isCachedOrUnknown =
                                cacheItem == null ||
                                (cacheItem.error?.ID != ErrorType.DATA_NOT_CACHED &&
                                cacheItem.error?.ID != ErrorType.LOCAL_DATA_MISSING);
                            // A flag on either the group or the entity is enough.
                            bool isCachable = dynamicEntityGroup.IsCachable || dynamicEntity.IsCachable;
                            bool isCrawlable = dynamicEntityGroup.IsCrawlable || dynamicEntity.IsCrawlable;

                            // URLs containing "generateQRCode" are never crawled. Otherwise a
                            // cachable URL is crawled if it is crawlable or already cached. For
                            // example, a cachable but not crawlable link whose cache entry says
                            // DATA_NOT_CACHED is skipped, while the same link with a cached copy
                            // is fetched again to refresh it.
                            if (!(dynamicEntity.URL.Contains("generateQRCode")) && isCachable && (isCachedOrUnknown || isCrawlable))
                            {
                                await RecursiveRequests(dynamicEntity.URL, state, visitedURLs, cancellationToken);
                            }
                        }
                    }
                }
            }

            if (state?.Form != null)
            {

                // The form is rebuilt with the current user-customer and equipment, so its
                // elements URL includes their IDs.
                state.Form = new Form(state.Form, state.UserCustomer, state.Equipment);
                string formElementsURL = GetFormElementsAPIString(state.Form.FormResponse);
                // The elements URL is marked visited before the fetch, so the same form reached
                // from another page is not fetched twice.
                if (!(visitedURLs.ContainsKey(formElementsURL)))
                {
                    visitedURLs[formElementsURL] = true;
                    // Awaited through Unwrap, so the crawl step finishes only after the response
                    // data has been replaced and the image downloads queued.
                    await GetAllFormElementsAsync(state.Form.FormResponse).ContinueWith(async (task) => {
                        UniversalModel updatedFormResponse = await task;
                        // An error reply has no elements; the form is then left as it is.
                        if (updatedFormResponse.AllFormElements == null)
                        {
                            return;
                        }
                        // The form's response data is replaced with the data carried by each
                        // returned element, in the server's order.
                        state.Form.FormResponse.ResponseData = new List<FormResponseData>(updatedFormResponse.AllFormElements.Select((FormElement c) => c.formResponseData));

                        PredownloadFormImages(state.Form.FormResponse);
                    }).Unwrap();
                }
            }
            return true;
        }
        /// <summary>
        /// Queues a download for the image of each Image element, for each InlineImage element that
        /// has a value, and for each photo that is not stored locally. The downloads run at the
        /// lowest priority and are not awaited. Always returns true.
        /// </summary>
        public static bool PredownloadFormImages(FormResponse formResponse)
        {
            // Download those images in the background as we don't have to wait on it to finish.
            foreach (FormResponseData currResponseData in formResponse.ResponseData)
            {
                if (currResponseData.FormElement != null)
                {
                    if (currResponseData.FormElement.formElementTypeID == FormElementType.Image || (currResponseData.FormElement.formElementTypeID == FormElementType.InlineImage && currResponseData != null && currResponseData.FormElement?.StringValue != null))
                    {
                        ImageService.Instance.LoadUrl(currResponseData.FormElement.StringValue).WithPriority(FFImageLoading.Work.LoadingPriority.Lowest).DownloadOnly();
                    }
                    // Photos with IsLocal set are already on the device and are skipped.
                    foreach (PhotoRecord photoRecord in currResponseData.MediaFilePaths)
                    {
                        if (!(photoRecord.IsLocal))
                        {
                            ImageService.Instance.LoadUrl(photoRecord.FullSource).WithPriority(FFImageLoading.Work.LoadingPriority.Lowest).DownloadOnly();
                        }
                    }
                }
            }
            return true;
        }
        #endregion recursiveCalls

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no argument, the compiler passes the calling member's name as the property name.
        /// </summary>
        void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanged

        #region files
        /// <summary>
        /// Downloads a remote file to its cache path and records progress in fileRecordDownloads.
        /// Each change is announced with DownloadProgressChanged. Returns false for a null or local
        /// record, a skipped duplicate or a failure, and true once the file is written.
        /// </summary>
        public async Task<Boolean> DownloadFile(FileRecord fileRecord, Boolean force = false)
        {
            // A null record gives null here, and null != false is true, so null records are
            // refused along with local ones.
            if (fileRecord?.IsLocal != false) { return false; }

            //First Check that there is not download already in progress
            var task_in_progress = fileRecordDownloads.TryGetValue(fileRecord.URLHash, out double? current_progress);
            // A download is skipped when the record already has progress of 0 or more, unless
            // forced; this includes a finished file at 1. A failed entry at -1 or an unknown null
            // entry allows a new attempt.
            if (!(force) && task_in_progress && current_progress.HasValue && current_progress.Value >= 0)
            {
                return false;
            }

            //Add the Download to Memory of Sessions
            fileRecordDownloads.AddOrUpdate(fileRecord.URLHash, 0, (key, oldValue) => 0);
            // Progress is reset to 0 before the request, so a concurrent call sees a download in
            // progress and backs off.
            MessagingCenter.Send(fileRecord, "DownloadProgressChanged");

            try
            {
                // Uses the shared client, so the request carries its DeviceID and Token headers. A
                // non-success status throws from EnsureSuccessStatusCode, and the catch records it
                // as -1.
                using (var httpResponse = await httpClient.GetAsync(fileRecord.FullURL))
                {
                    httpResponse.EnsureSuccessStatusCode();

                    // Create the necessary Cache Directories
                    Directory.CreateDirectory(Path.GetDirectoryName(fileRecord.CachePath));

                    // Actually open the file streams and make the file downloaded
                    using (Stream contentStream = await httpResponse.Content.ReadAsStreamAsync())
                    using (Stream fileStream = new FileStream(fileRecord.CachePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 8192, true))
                    {
                        long totalRead = 0;
                        long totalReads = 0;
                        byte[] buffer = new byte[8192];
                        bool isMoreToRead = true;

                        // Loop to download the results
                        do
                        {
                            var read = await contentStream.ReadAsync(buffer, 0, buffer.Length);

                            // A zero-byte read marks the end of the stream and ends the loop.
                            if (read == 0)
                            {
                                isMoreToRead = false;
                            }
                            else
                            {
                                await fileStream.WriteAsync(buffer, 0, read);

                                totalRead += read;
                                totalReads += 1;

                                // The fraction is the stream position over its length. For a
                                // 20,000-byte file read in full 8,192-byte chunks, it reports
                                // 0.4096, 0.8192 and then 1.0.
                                var downloadedFraction = contentStream.Position * 1.0 / contentStream.Length;
                                fileRecordDownloads.AddOrUpdate(fileRecord.URLHash, downloadedFraction, (key, oldValue) => downloadedFraction);
                                MessagingCenter.Send(fileRecord, "DownloadProgressChanged");
                            }
                        }
                        while (isMoreToRead);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, whether HTTP, I/O or stream, marks the record with -1 so the UI can
                // show an error and a later call may retry.
                fileRecordDownloads.AddOrUpdate(fileRecord.URLHash, -1, (key, oldValue) => -1);
                MessagingCenter.Send(fileRecord, "DownloadProgressChanged");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null for local files. For a record with no entry, for example after an app
        /// restart, it rebuilds the entry from disk: 1 if the cached file exists, otherwise null.
        /// An existing entry is returned as stored.
        /// </summary>
        public double? DownloadFileStatus(FileRecord fileRecord)
        {
            if (fileRecord.IsLocal)
            {
                return null;
            }
            double? current_progress = null;
            if (!(fileRecordDownloads.TryGetValue(fileRecord.URLHash, out current_progress)))
            {
                //Failed to get the Task item, and thus we must have restarted the app or becasue there has not been any requests on this
                if (File.Exists(fileRecord.CachePath))
                {
                    current_progress = 1;
                }
                // The rebuilt value is stored and announced, so later calls find the entry. A
                // partial file left by an interrupted download also counts as 1 here.
                fileRecordDownloads.AddOrUpdate(fileRecord.URLHash, current_progress, (key, oldValue) => current_progress);
                MessagingCenter.Send(fileRecord, "DownloadProgressChanged");
            }
            // Possible results are null, a fraction from 0 to 1, or -1 for a failed download.
            return current_progress;
        }
        #endregion files
    }
    #endregion SessionManager
}
