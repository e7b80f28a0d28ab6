/*
 * Static helpers that turn connections, service log records and group entities into the forms used
 * elsewhere. Metadata is serialized to XML text with the namespace attribute cut out, and log
 * entries and group info are copied property by property into new objects.
 */
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public static class RDMOBusinessHelper
    {
        /// <summary>
        /// Replace matches this text literally, so only this exact attribute, with double quotes
        /// and no extra spaces, is removed.
        /// </summary>
        public const string DALDEVEL_NAMESPACE = "xmlns=\"http://daldevel.net/\"";

        public static string GetMetaDataString(Connection connection)
        {
            if (connection == null) return null;
            // A null connection yields null; removing the attribute keeps the space before it, so
            // a root tag like <Meta xmlns=..> ends up as <Meta >.
            return SerializationManager.SaveObjectToString(connection.ToMetaData()).NullToEmpty().Replace(DALDEVEL_NAMESPACE, string.Empty);
        }

        public static LogEntryEntity ToLogEntryEntity(ConnectionLogEntity connectionLog)
        {
            // Null in gives null out; a missing ConnectionID, MessageType or StartDateTime falls
            // back to its default value, so a missing MessageType becomes the ConnectionLogMessage
            // with underlying value 0.
            if (connectionLog == null) return null;
            return new LogEntryEntity()
            {
                Prompt = connectionLog.Prompt,
                Data = connectionLog.Data,
                ID = connectionLog.ID,
                ConnectionID = connectionLog.ConnectionID.GetValueOrDefault(),
                MessageType= (ConnectionLogMessage)connectionLog.MessageType.GetValueOrDefault(),
                OpenMode = connectionLog.OpenMode,
                CloseMode = connectionLog.CloseMode,
                Cost = connectionLog.Cost,
                StartDateTime = connectionLog.StartDateTime.GetValueOrDefault(),
                EndDateTime = connectionLog.EndDateTime,
                SupportClose = connectionLog.SupportClose,
                IsEmbedded = connectionLog.IsEmbedded,
                MachineName = connectionLog.MachineName,
                Message = connectionLog.Message,
                ConnectionName = connectionLog.ConnectionName,
                ConnectionTypeName = connectionLog.ConnectionTypeName,
                GroupName = connectionLog.GroupName,
                HostName = connectionLog.HostName,
                TicketNumber = connectionLog.TicketNumber,
                ActivityDuration = connectionLog.ActivityDuration,
                Comment = connectionLog.Comment,
                ClosePrompt = connectionLog.ClosePrompt,
                Status = connectionLog.Status,

            };
        }

        public static RDMOGroupInfo ToRDMGroupInfo(GroupInfoEntity entity)
        {
            // There is no null check here, unlike the helpers above: a null entity throws
            // NullReferenceException on the first property read.
            return new RDMOGroupInfo() 
            { 
                ID = entity.ID, 
                Name = entity.Name, 
                Description = entity.Description
            };
        }
    }
}
