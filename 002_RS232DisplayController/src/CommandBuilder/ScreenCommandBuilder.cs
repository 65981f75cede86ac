/*
 * Defines the contract each display's command builder fills. That covers framing commands for a
 * destination, normalising complete commands, computing check codes, parsing replies and splicing
 * in parameter data, plus supplying the serial line settings ComController opens the port with.
 */
using RS232_Display_Controller.COMController;
using System;
using System.Collections.Generic;
namespace RS232_Display_Controller.CommandBuilder
{
    public abstract class ScreenCommandBuilder
    {
        /// <summary>
        /// Selects how ComController turns command text into bytes; NONE falls back to hex there.
        /// </summary>
        public enum CommunicationsMessageType
        {
            NONE, ASCII, HEX, UNICODE
        }

        public abstract string BuildCommand(ComController.Commands command, string destinationId, bool stripSpaces);

        public abstract string BuildCommand(string command, string destinationId, bool stripSpaces);

        public abstract string BuildCommandNew(string command, string destinationId, bool stripSpaces);

        public abstract String BuildCompleteCommand(String command);

        /// <summary>
        /// These convenience overloads always strip spaces, and ComController's BuildCommand calls
        /// go through them.
        /// </summary>
        public string BuildCommand(ComController.Commands command, string destinationId)
        {
            return BuildCommand(command, destinationId, true);
        }

        public string BuildCommand(string command, string destinationId)
        {
            return BuildCommand(command, destinationId, true);
        }

        /// <summary>
        /// Filled by subclass constructors. commandValues holds hex body templates per command, and
        /// screenIds maps user-facing ids to the destination byte.
        /// </summary>
        protected Dictionary<ComController.Commands, string> commandValues = new Dictionary<ComController.Commands, string>();
        protected Dictionary<string, string> screenIds = new Dictionary<string, string>();

        public abstract SerialPortSpec GetSerialPortSpec();

        /// <summary>
        /// Returns HEX unless a subclass overrides it.
        /// </summary>
        public virtual CommunicationsMessageType GetCommunicationsMessageType()
        {
            return CommunicationsMessageType.HEX;
        }

        protected abstract String CalculateCheckCode(String messageBody);

        public abstract CommandResponse BuildResponse(byte[] buff);

        public abstract CommandResponse BuildResponseNew(byte[] buff, int byteLength);

        public abstract void BuildParamsData(List<string> args);

        public abstract string BuildCommandWithParamsData(string currentMessage, string paramsData);

        public abstract string GetParamsData();
    }
}
