/*
 * Declares jump actions: jumping to a connection, logging off plainly or by macro, and sending a
 * message given as a JumpMessage, as a Connection, or as channel name, jump Guid and message type.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public interface IJumpView
    {

        bool IsAgentLogOffAvailable { get; }

        IJumpClient JumpClient { get; }

        void Jump(Connection connection);

        void LogOff();

        void LogOffMacro();

        void SendMessage(JumpMessage message);

        void SendMessage(Connection connection);

        void SendMessage(string channelName, Guid jumpID, JumpMessageType messageType);

    }
}
