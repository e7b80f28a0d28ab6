using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// What a data source call answers: whether it went well and the error when not.
    /// </summary>
    public class BaseResultEntity
    {
        public string ErrorMessage { get; set; }

        public bool? Exists { get; set; }

        public SaveResult Result { get; set; }

        /// <summary>
        /// The result as its error code.
        /// </summary>
        public static explicit operator string(BaseResultEntity result)
        {
            return result?.Result.ToString();
        }
    }
}
