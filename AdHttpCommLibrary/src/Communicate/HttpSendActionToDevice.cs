/*
 * Sends one fire-and-forget POST asking the phone app at the given address to open its permission
 * settings, using a short-lived client only for the base class request helper.
 */
using AdHttpCommLibrary.Communicate.SMS;
using CommonModelLibrary.Utility;
using System;
using ToolsHelper.SysLog;

namespace AdHttpCommLibrary.Communicate
{
    public class HttpSendActionToDevice
    {
        public static void SendSwitchAPPSettingView(string requestIP)
        {

            // Only the inherited RequestHttpData helper is used on this instance, so any
            // BaseHttpCommunicate subclass would serve.
            BaseHttpCommunicate httpSMS = new HttpSMS(requestIP);

            try
            {
                //http://TP_IP:8888/applications/permissions
                string url = string.Format(AdHttpRequestURLManager.getInstence().requestPermissionSetURL, requestIP);

                LogMessager.WriteInfo("SendSwitchAPPSettingView Start");

                // 500 ms timeout and no retry; the reply is not checked, and errors are only
                // logged.
                httpSMS.RequestHttpData(url, 500, "POST", "", false);
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("SendSwitchAPPSettingView Exception:{0}", ex.StackTrace), LogMessager.LogMessageType.ERROR);

            }

        }
    }
}
