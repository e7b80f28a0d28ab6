/*
 * Holds one data entry template. Name, mapping, a single URL, group and image come from the
 * constructor; the HTML field names and the login type keep their default values until they are
 * assigned through their properties.
 */
using System;
using System.Drawing;
using Environment = System.Environment;

using Core.Graphics;
using System.Security.Authentication;
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntryTemplate
    {
        public DataEntryTemplate(string name, string mapping, string url, DataEntryTemplateGroup groupType, IImage image)
        {
            Group = groupType;
            Image = image;
            Mapping = mapping;
            Name = name;
            // The single URL is wrapped in a one-element array, so a null url gives an array
            // holding null instead of an empty array.
            Urls = new[] { url };
        }


        public DataEntryTemplateGroup Group { get; set; }
        public string HtmlPasswordNameOrID { get; set; }
        public string HtmlSubmitNameOrID { get; set; }
        public string HtmlUserNameOrID { get; set; }
        public IImage Image { get; set; }
        public DataEntryLoginType LoginType { get; set; }
        public string Mapping { get; set; }
        public string Name { get; set; }
        public string[] Urls { get; set; }
    }
}
