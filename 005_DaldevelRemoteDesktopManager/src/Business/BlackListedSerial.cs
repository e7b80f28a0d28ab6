
/*
 * Holds a comment, a date string and a set of serials, and the constructor turns a null serials
 * argument into an empty array.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    [CoreLibClass]
    public class BlackListedSerial
    {

        public BlackListedSerial(string comment, string date, string[] serials)
        {
            Comment = comment;
            Date = date;
            Serials = serials;

            if(Serials == null)
                Serials = new string[] { };
        }

        public string Comment { get; set; }

        public string Date { get; set; }

        public string[] Serials { get; set; }
    }
}
