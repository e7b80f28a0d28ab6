/*
 * Sends two-factor validation codes as SMS and checks Twilio credentials. Every call builds a
 * fresh TwilioRestClient from the account SID and auth token, so no client or credential state is
 * kept between calls. The only static state is CarrierList, a list of domain suffixes that each
 * begin with "@"; it stays null until InitializeCarrierList runs. The TwoFactorInfo overload of
 * SendSms unpacks its fields and delegates to the string overload, which builds the message body
 * and hands it to the client.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Twilio.Model;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class SmsManager
    {
        /// <summary>
        /// Null until InitializeCarrierList is called. Only this class can assign the property, but
        /// callers can still change the returned list's contents through IList.
        /// </summary>
        public static IList<string> CarrierList { get; private set; }
        /// <summary>
        /// Initializes the carrier list.
        /// </summary>
        public static void InitializeCarrierList()
        {
            // Each call builds a new list and replaces the old one, so calling twice leaves one
            // copy of each suffix rather than duplicates. Entries keep the insertion order below.
            CarrierList = new List<string>();

            CarrierList.Add("@itelemigcelular.com.br");
            CarrierList.Add("@message.alltel.com");
            CarrierList.Add("@message.pioneerenidcellular.com");
            CarrierList.Add("@messaging.cellone-sf.com");
            CarrierList.Add("@messaging.centurytel.net");
            CarrierList.Add("@messaging.sprintpcs.com");
            CarrierList.Add("@mobile.att.net");
            CarrierList.Add("@mobile.cell1se.com");
            CarrierList.Add("@mobile.celloneusa.com");
            CarrierList.Add("@mobile.dobson.net");
            CarrierList.Add("@mobile.mycingular.com");
            CarrierList.Add("@mobile.mycingular.net");
            CarrierList.Add("@mobile.surewest.com");
            CarrierList.Add("@msg.acsalaska.com");
            CarrierList.Add("@msg.clearnet.com");
            CarrierList.Add("@msg.mactel.com");
            CarrierList.Add("@msg.myvzw.com");
            CarrierList.Add("@msg.telus.com");
            CarrierList.Add("@mycellular.com");
            CarrierList.Add("@mycingular.com");
            CarrierList.Add("@mycingular.net");
            CarrierList.Add("@mycingular.textmsg.com");
            CarrierList.Add("@o2.net.br");
            CarrierList.Add("@ondefor.com");
            CarrierList.Add("@pcs.rogers.com");
            CarrierList.Add("@personal-net.com.ar");
            CarrierList.Add("@personal.net.py");
            CarrierList.Add("@portafree.com");
            CarrierList.Add("@qwest.com");
            CarrierList.Add("@qwestmp.com");
            CarrierList.Add("@sbcemail.com");
            CarrierList.Add("@sms.bluecell.com");
            CarrierList.Add("@sms.cwjamaica.com");
            CarrierList.Add("@sms.edgewireless.com");
            CarrierList.Add("@sms.hickorytech.com");
            CarrierList.Add("@sms.net.nz");
            CarrierList.Add("@sms.pscel.com");
            CarrierList.Add("@smsc.vzpacifica.net");
            CarrierList.Add("@speedmemo.com");
            CarrierList.Add("@suncom1.com");
            CarrierList.Add("@sungram.com");
            CarrierList.Add("@telesurf.com.py");
            CarrierList.Add("@teletexto.rcp.net.pe");
            CarrierList.Add("@text.houstoncellular.net");
            CarrierList.Add("@text.telus.com");
            CarrierList.Add("@timnet.com");
            CarrierList.Add("@timnet.com.br");
            CarrierList.Add("@tms.suncom.com");
            CarrierList.Add("@tmomail.net");
            CarrierList.Add("@tsttmobile.co.tt");
            CarrierList.Add("@txt.bellmobility.ca");
            CarrierList.Add("@typetalk.ruralcellular.com");
            CarrierList.Add("@unistar.unifon.com.ar");
            CarrierList.Add("@uscc.textmsg.com");
            CarrierList.Add("@voicestream.net");
            CarrierList.Add("@vtext.com");
            CarrierList.Add("@wireless.bellsouth.com");

        }




        /// <summary>
        /// AccountName becomes the recipient and ValidationCode the code. A null twoFactorInfo
        /// throws NullReferenceException before any client is created.
        /// </summary>
        public static Message SendSms(string accountSID, string authToken, string from, TwoFactorInfo twoFactorInfo)
        {
            return SendSms(accountSID, authToken, from, twoFactorInfo.AccountName, twoFactorInfo.ValidationCode);
        }

        public static Message SendSms(string accountSID, string authToken, string from, string to, string twoFactorValidationCode)
        {
            // A new client is created on each call; nothing is cached between sends.
            var client = new TwilioRestClient(accountSID, authToken);

            // The code is inserted into the body unchanged, so code 123456 gives "Your validation
            // code is 123456". The returned Message is whatever the client yields for this send.
            return client.SendMessage(from, to, $"Your validation code is {twoFactorValidationCode}");
        }



        /// <summary>
        /// Makes one account request with the given SID and token and returns the result. This lets
        /// callers check a credential pair without sending a message.
        /// </summary>
        public static Account TwilioCheck(string accountSID, string authToken)
        {
            var client = new TwilioRestClient(accountSID, authToken);

            return client.GetAccount();
        }



    }
}
