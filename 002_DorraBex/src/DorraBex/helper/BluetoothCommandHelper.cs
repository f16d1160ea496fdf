/*
 * Translates between BluetoothCommand values and the four-character ASCII headers sent over the
 * link, each a letter pair framed by '#' and '*'. GetCommandBytes encodes an outgoing command.
 * TryDecodeCommand reads the header at the front of a received byte buffer, and DecodeCommand
 * wraps it to throw when nothing matches. The classification helpers group commands and treat
 * SPECIAL_EXECUTE_RESPONSE_COMMAND as equivalent to both execute commands, so a comparison against
 * it accepts either one. The class holds no state.
 */
using DorraBex.enums;
using DorraBex.objects;
using System.Text;

namespace DorraBex.helper
{
    class BluetoothCommandHelper
    {
        /// <summary>
        /// Both execute commands share this header, and decoding it always yields
        /// EXECUTE_RESET_MAINTENANCE_DAYS, so the header alone does not tell the two apart.
        /// </summary>
        internal const string EXECUTE_COMMAND = "#WX*";
        internal const string READ_ALL_COMMAND = "#RA*";
        internal const string READ_DATA_SET_COMMAND = "#RD*";
        internal const string READ_REAL_TIME_COMMAND = "#RR*";
        internal const string READ_EVENTS_COMMAND = "#RE*";
        internal const string READ_INCIDENTS_COMMAND = "#RI*";
        internal const string WRITE_DATA_SET_COMMAND = "#WD*";
        internal const string WRITE_FROM_SERVICE_COMMAND = "#WS*";
        internal const string WRITE_TIME_COMMAND = "#WT*";
        internal const string ACKNOWLEDGE_EVENTS_COMMAND = "#AE*";
        internal const string ACKNOWLEDGE_INCIDENTS_COMMAND = "#AI*";
        internal const string ACKNOWLEDGE_HORN_COMMAND = "#AH*";
        internal const string TEST_READ_DATA = "#RZ*";
        internal const string STOP_COMMUNICATION_COMMAND = "#OF*";

        /// <summary>
        /// Returns the four ASCII bytes of the header; for example READ_ALL_COMMAND gives "#RA*",
        /// which is bytes 35, 82, 65, 42.
        /// </summary>
        internal byte[] GetCommandBytes(BluetoothCommand command)
        {

            string commandValue;

            switch (command)
            {
                // Both execute variants send the identical "#WX*" header; nothing here adds a
                // distinguishing payload.
                case BluetoothCommand.EXECUTE_RESET_MAINTENANCE_DAYS:
                    commandValue = EXECUTE_COMMAND;
                    break;

                case BluetoothCommand.EXECUTE_MEASURING_SYSTEM_SENSOR_CALIBRATION:
                    commandValue = EXECUTE_COMMAND;
                    break;

                case BluetoothCommand.READ_ALL_COMMAND:
                    commandValue = READ_ALL_COMMAND;
                    break;

                case BluetoothCommand.READ_DATA_SET_COMMAND:
                    commandValue = READ_DATA_SET_COMMAND;
                    break;

                case BluetoothCommand.READ_REAL_TIME_COMMAND:
                    commandValue = READ_REAL_TIME_COMMAND;
                    break;

                case BluetoothCommand.READ_EVENTS_COMMAND:
                    commandValue = READ_EVENTS_COMMAND;
                    break;

                case BluetoothCommand.READ_INCIDENTS_COMMAND:
                    commandValue = READ_INCIDENTS_COMMAND;
                    break;

                case BluetoothCommand.WRITE_DATA_SET_COMMAND:
                    commandValue = WRITE_DATA_SET_COMMAND;
                    break;

                case BluetoothCommand.WRITE_FROM_SERVICE_COMMAND:
                    commandValue = WRITE_FROM_SERVICE_COMMAND;
                    break;

                case BluetoothCommand.WRITE_TIME_COMMAND:
                    commandValue = WRITE_TIME_COMMAND;
                    break;

                case BluetoothCommand.ACKNOWLEDGE_EVENTS_COMMAND:
                    commandValue = ACKNOWLEDGE_EVENTS_COMMAND;
                    break;

                case BluetoothCommand.ACKNOWLEDGE_INCIDENTS_COMMAND:
                    commandValue = ACKNOWLEDGE_INCIDENTS_COMMAND;
                    break;

                case BluetoothCommand.ACKNOWLEDGE_HORN_COMMAND:
                    commandValue = ACKNOWLEDGE_HORN_COMMAND;
                    break;

                case BluetoothCommand.TEST_READ_DATA:
                    commandValue = TEST_READ_DATA;
                    break;

                default:
                    // Reached by any enum value without a case above, including
                    // SPECIAL_EXECUTE_RESPONSE_COMMAND and STOP_COMMUNICATION_COMMAND.
                    throw ServtoothException.CreateAndLogR(ServtoothFailure.UNKNOWN_COMMAND, "Command to string with: ", command);
            }

            return Encoding.ASCII.GetBytes(commandValue);

        }

        /// <summary>
        /// Uses the same decoding as TryDecodeCommand, but an unmatched header throws the exception
        /// built by ServtoothException.CreateAndLogR with UNKNOWN_COMMAND, with the buffer's byte
        /// values joined into the message.
        /// </summary>
        internal BluetoothCommand DecodeCommand(System.Collections.Generic.List<byte> recievedDataBuffer)
        {
            BluetoothCommand? decodedCommand = TryDecodeCommand(recievedDataBuffer);

            if (!decodedCommand.HasValue)
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.UNKNOWN_COMMAND, "Command to string with: ", "commandString:", recievedDataBuffer != null ? string.Join(", ", recievedDataBuffer) : "<empty>");
            }


            return decodedCommand.Value;
        }

        /// <summary>
        /// Reads only the first four bytes and ignores the rest of the buffer, so the list must
        /// hold at least four bytes or the indexer throws. Each byte is cast to the char with the
        /// same code, so bytes 35, 82, 68, 42 form "#RD*" and return READ_DATA_SET_COMMAND. A
        /// header that matches no case returns null instead of throwing.
        /// </summary>
        internal BluetoothCommand? TryDecodeCommand(System.Collections.Generic.List<byte> recievedDataBuffer)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append((char)recievedDataBuffer[0]);
            stringBuilder.Append((char)recievedDataBuffer[1]);
            stringBuilder.Append((char)recievedDataBuffer[2]);
            stringBuilder.Append((char)recievedDataBuffer[3]);

            string command = stringBuilder.ToString();

            switch (command)
            {

                case READ_ALL_COMMAND:
                    return BluetoothCommand.READ_ALL_COMMAND;

                case READ_DATA_SET_COMMAND:
                    return BluetoothCommand.READ_DATA_SET_COMMAND;

                case READ_REAL_TIME_COMMAND:
                    return BluetoothCommand.READ_REAL_TIME_COMMAND;

                case READ_EVENTS_COMMAND:
                    return BluetoothCommand.READ_EVENTS_COMMAND;

                case READ_INCIDENTS_COMMAND:
                    return BluetoothCommand.READ_INCIDENTS_COMMAND;

                case WRITE_DATA_SET_COMMAND:
                    return BluetoothCommand.WRITE_DATA_SET_COMMAND;

                case WRITE_FROM_SERVICE_COMMAND:
                    return BluetoothCommand.WRITE_FROM_SERVICE_COMMAND;

                case WRITE_TIME_COMMAND:
                    return BluetoothCommand.WRITE_TIME_COMMAND;

                // "#WX*" maps only to the reset variant; callers that must accept either execute
                // command can compare through AreSameOrEquivalentCommands.
                case EXECUTE_COMMAND:
                    return BluetoothCommand.EXECUTE_RESET_MAINTENANCE_DAYS;

                case ACKNOWLEDGE_EVENTS_COMMAND:
                    return BluetoothCommand.ACKNOWLEDGE_EVENTS_COMMAND;

                case ACKNOWLEDGE_INCIDENTS_COMMAND:
                    return BluetoothCommand.ACKNOWLEDGE_INCIDENTS_COMMAND;

                case ACKNOWLEDGE_HORN_COMMAND:
                    return BluetoothCommand.ACKNOWLEDGE_HORN_COMMAND;

                case TEST_READ_DATA:
                    return BluetoothCommand.TEST_READ_DATA;

                case STOP_COMMUNICATION_COMMAND:
                    return BluetoothCommand.STOP_COMMUNICATION_COMMAND;
            }


            return null;
        }

        /// <summary>
        /// True for the three write commands and for anything equivalent to
        /// SPECIAL_EXECUTE_RESPONSE_COMMAND, meaning that value itself and both execute commands;
        /// read, acknowledge, test and stop commands give false.
        /// </summary>
        internal bool IsWriteCommand(BluetoothCommand command)
        {
            return BluetoothCommand.WRITE_DATA_SET_COMMAND == command || BluetoothCommand.WRITE_FROM_SERVICE_COMMAND == command || BluetoothCommand.WRITE_TIME_COMMAND == command || AreSameOrEquivalentCommands(BluetoothCommand.SPECIAL_EXECUTE_RESPONSE_COMMAND, command);
        }

        /// <summary>
        /// True for exactly three values: SPECIAL_EXECUTE_RESPONSE_COMMAND,
        /// EXECUTE_RESET_MAINTENANCE_DAYS and EXECUTE_MEASURING_SYSTEM_SENSOR_CALIBRATION.
        /// </summary>
        internal bool IsExecuteCommand(BluetoothCommand command)
        {
            return AreSameOrEquivalentCommands(BluetoothCommand.SPECIAL_EXECUTE_RESPONSE_COMMAND, command);
        }

        /// <summary>
        /// This is plain equality with one widening, applied in both argument orders:
        /// SPECIAL_EXECUTE_RESPONSE_COMMAND matches either execute command.
        /// </summary>
        internal bool AreSameOrEquivalentCommands(BluetoothCommand? first, BluetoothCommand? second)
        {
            // A null on either side, including both null, counts as not equivalent.
            if (!first.HasValue || !second.HasValue)
            {
                return false;
            }

            if (first == second)
            {
                return true;
            }

            if (BluetoothCommand.SPECIAL_EXECUTE_RESPONSE_COMMAND == first || BluetoothCommand.SPECIAL_EXECUTE_RESPONSE_COMMAND == second)
            {
                // Picks whichever side is not the special value. For example,
                // (EXECUTE_RESET_MAINTENANCE_DAYS, SPECIAL_EXECUTE_RESPONSE_COMMAND) takes the
                // first and returns true, while (SPECIAL_EXECUTE_RESPONSE_COMMAND,
                // READ_ALL_COMMAND) falls through to false.
                BluetoothCommand command = (BluetoothCommand.SPECIAL_EXECUTE_RESPONSE_COMMAND == first) ? second.Value : first.Value;

                if (BluetoothCommand.EXECUTE_MEASURING_SYSTEM_SENSOR_CALIBRATION == command || BluetoothCommand.EXECUTE_RESET_MAINTENANCE_DAYS == command)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
