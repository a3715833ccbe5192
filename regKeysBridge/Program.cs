/*
 * Connects as a client to an app service in its own package and waits for a request whose first
 * entry is "request" with value "RunRegKeysQuery". It then reads six numeric settings from the
 * current user's registry and answers with them. Main opens the connection and blocks on an event.
 * The request handler fills six static fields through RunRegKeysQuery, sends them as a ValueSet
 * and ends the process. If the other side closes the service, the event is set and Main returns.
 */
using System;
using System.Linq;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel;
using System.Threading;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.Win32;

namespace regKeysBridge
{
    class Program
    {
        const bool FORCE_EXIT_AFTER_GETTING_REGKEYS = true;
        static bool CONSOLE_PRINT = false;

        static AppServiceConnection connection = null;
        /// <summary>
        /// Connection_ServiceClosed and a failed open set this, and Main waits on it, so the process
        /// stays alive while the asynchronous connection does its work.
        /// </summary>
        static AutoResetEvent appServiceExit;

        /// <summary>
        /// Subkey under HKEY_CURRENT_USER, opened again by Read for every value it looks up.
        /// </summary>
        const string DalbeRio_FFP_RegKey = "SOFTWARE\\DalbeRio\\FFP";
        //HIGH
        const string ThresHIGH_mg_REGKEY = "ThresHIGH_mg";
        const ushort ThresHIGH_mg_DEFAULT = 380;
        //MEDIUM
        const string ThresMEDIUM_mg_REGKEY = "ThresMEDIUM_mg";
        const ushort ThresMEDIUM_mg_DEFAULT = 290;
        //LOW
        const string ThresLOW_mg_REGKEY = "ThresLOW_mg";
        const ushort ThresLOW_mg_DEFAULT = 120;

        //HIGH
        const string DurHIGH_ms_REGKEY = "DurHIGH_ms";
        const ushort DurHIGH_ms_DEFAULT = 6;
        //MEDIUM
        const string DurMEDIUM_ms_REGKEY = "DurMEDIUM_ms";
        const ushort DurMEDIUM_ms_DEFAULT = 15;
        //LOW
        const string DurLOW_ms_REGKEY = "DurLOW_ms";
        const ushort DurLOW_ms_DEFAULT = 40;

        /// <summary>
        /// Written by RunRegKeysQuery and read by Connection_RequestReceived, so the query must run
        /// before the ValueSet is built; each field holds either a parsed registry value or its
        /// constant default.
        /// </summary>
        static ushort ThresLOW_mg;
        static ushort ThresMEDIUM_mg;
        static ushort ThresHIGH_mg;
        static ushort DurLOW_ms;
        static ushort DurMEDIUM_ms;
        static ushort DurHIGH_ms;

        /// <summary>
        /// Output appears only while CONSOLE_PRINT is true; with it false as set here, every
        /// PrintDebug call is silent.
        /// </summary>
        private static void PrintDebug(string message)
        {
            if (CONSOLE_PRINT)
                Console.WriteLine(message);
        }

        static void Main(string[] args)
        {
            PrintDebug("**** Query Register Keys database for FF parameters values ****");
            PrintDebug("***************   and return data to UWP app   ****************");

            appServiceExit = new AutoResetEvent(false);

            InitializeAppServiceConnection();
            // InitializeAppServiceConnection is async void and returns at its first await, so
            // without this wait Main would end and the process would exit before any request could
            // arrive.
            appServiceExit.WaitOne();
        }

        private async static void InitializeAppServiceConnection()
        {
            connection = new AppServiceConnection();
            connection.AppServiceName = "HDDFreeFallProtectionService";
            // Points at a service inside the same package as this process, which is why reading
            // Package.Current needs package identity.
            connection.PackageFamilyName = Package.Current.Id.FamilyName;
            connection.RequestReceived += Connection_RequestReceived;
            connection.ServiceClosed += Connection_ServiceClosed;

            AppServiceConnectionStatus status = await connection.OpenAsync();

            // Requests can arrive only after Success; every other status is logged and ends the
            // helper.
            switch (status)
            {
                case AppServiceConnectionStatus.Success:
                    PrintDebug("Connection established - waiting for requests");
                    break;
                case AppServiceConnectionStatus.AppNotInstalled:
                    PrintDebug("The app AppServicesProvider is not installed.");
                    break;
                case AppServiceConnectionStatus.AppUnavailable:
                    PrintDebug("The app AppServicesProvider is not available.");
                    break;
                case AppServiceConnectionStatus.AppServiceUnavailable:
                    PrintDebug($"The app AppServicesProvider is installed but it does not provide the app service {connection.AppServiceName}.");
                    break;
                case AppServiceConnectionStatus.Unknown:
                    PrintDebug($"An unkown error occurred while we were trying to open an AppServiceConnection.");
                    break;
            }
            if (status != AppServiceConnectionStatus.Success)
                appServiceExit.Set();
        }

        private static void Connection_ServiceClosed(AppServiceConnection sender, AppServiceClosedEventArgs args)
        {
            appServiceExit.Set();
        }

        private static void Connection_RequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            // Only the first entry of the message is examined and any others are ignored; a
            // request that doesn't match gets no response.
            string key = args.Request.Message.First().Key;
            string val = args.Request.Message.First().Value.ToString();

            if ((key == "request") && (val == "RunRegKeysQuery"))
            {
                RunRegKeysQuery();

                PrintDebug("LOW:   \tThreshold [mg] = " + ThresLOW_mg + "\tDuration [msec] = " + DurLOW_ms + "\r\n" +
                           "MEDIUM:\tThreshold [mg] = " + ThresMEDIUM_mg + "\tDuration [msec] = " + DurMEDIUM_ms + "\r\n" +
                           "HIGH:  \tThreshold [mg] = " + ThresHIGH_mg + "\tDuration [msec] = " + DurHIGH_ms);

                // Each key is the same string as the registry value name, so the receiver looks up
                // every setting by that name; the values go in as ushort.
                var returnData = new ValueSet
                {
                    {ThresLOW_mg_REGKEY, ThresLOW_mg },
                    {ThresMEDIUM_mg_REGKEY, ThresMEDIUM_mg },
                    {ThresHIGH_mg_REGKEY, ThresHIGH_mg },
                    {DurLOW_ms_REGKEY, DurLOW_ms },
                    {DurMEDIUM_ms_REGKEY, DurMEDIUM_ms },
                    {DurHIGH_ms_REGKEY, DurHIGH_ms }
                };

                var resp = args.Request.SendResponseAsync(returnData);
                // Ends the process once the send has completed, so the reply reaches the app and
                // each launch serves one request.
                resp.Completed += delegate { Environment.Exit(0); };
            }
        }

        static string Read(string KeyName)
        {
            // Opening the registry key
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(DalbeRio_FFP_RegKey);

            // Making sure the key we wanted was even present
            if (rk == null) return null;

            try
            {
                // Registry value names are case-insensitive, so upper-casing doesn't change which
                // value is found. The cast accepts only string data, so a DWORD value throws
                // InvalidCastException and comes back as null. A missing value also gives null.
                return (string)rk.GetValue(KeyName.ToUpper());
            }
            catch
            {
                return null;
            }
            finally
            {
                rk.Dispose();
            }
        }
        /// <summary>
        /// Each setting is parsed in its own try block, so a bad value only resets that one setting
        /// to its default.
        /// </summary>
        static void RunRegKeysQuery()
        {
            PrintDebug("Received RunRegKeyQuery request. Working on it...");

            try
            {
                // ushort.Parse throws on null, on non-numeric text and on numbers outside 0 to
                // 65535, and the catch then uses the default. For example, "150" gives 150, while
                // "70000" overflows and gives 120. A DWORD 150 reaches Parse as null and also
                // gives 120.
                ThresLOW_mg = ushort.Parse(Read(ThresLOW_mg_REGKEY));
            }
            catch
            {
                ThresLOW_mg = ThresLOW_mg_DEFAULT;
            }

            try
            {
                ThresMEDIUM_mg = ushort.Parse(Read(ThresMEDIUM_mg_REGKEY));
            }
            catch
            {
                ThresMEDIUM_mg = ThresMEDIUM_mg_DEFAULT;
            }

            try
            {
                ThresHIGH_mg = ushort.Parse(Read(ThresHIGH_mg_REGKEY));
            }
            catch
            {
                ThresHIGH_mg = ThresHIGH_mg_DEFAULT;
            }

            try
            {
                DurLOW_ms = ushort.Parse(Read(DurLOW_ms_REGKEY));
            }
            catch
            {
                DurLOW_ms = DurLOW_ms_DEFAULT;
            }

            try
            {
                DurMEDIUM_ms = ushort.Parse(Read(DurMEDIUM_ms_REGKEY));
            }
            catch
            {
                DurMEDIUM_ms = DurMEDIUM_ms_DEFAULT;
            }

            try
            {
                DurHIGH_ms = ushort.Parse(Read(DurHIGH_ms_REGKEY));
            }
            catch
            {
                DurHIGH_ms = DurHIGH_ms_DEFAULT;
            }
        }
        /// <summary>
        /// Builds a one-entry ValueSet mapping "ErrorMessage" to "Unknown Request", sends it as the
        /// reply to the given request and returns the pending send operation.
        /// </summary>
        private static IAsyncOperation<AppServiceResponseStatus> SendUnknownRequestErrorAsync(AppServiceRequest request, string requestString)
        {
            var message = new ValueSet();
            message.Add("ErrorMessage", "Unknown Request");
            return request.SendResponseAsync(message);
        }
    }
}

// https://docs.microsoft.com/en-us/windows/uwp/launch-resume/how-to-create-and-consume-an-app-service-outofproc
// https://stackoverflow.com/questions/31045061/how-can-i-pass-a-value-from-uwp-back-to-a-win32-console-program
