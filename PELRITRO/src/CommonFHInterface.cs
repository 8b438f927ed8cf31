/*
 * Pulls numbers and words out of text replies and sends batches of read and write commands through
 * delegates the caller supplies. The two extractors narrow a reply by a chain of prefaces, then
 * read the token that follows the last one. SendCommand formats and sends each command right away,
 * in array order. SendCommands first formats every group, sends each distinct formatted string
 * once in sorted order, and stops at the first send that throws. It then maps the stored replies
 * back onto each group and sets a completed flag per group. Write groups are flat arrays of
 * command/value pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace PELRITRO
{
    public class CommonFHInterface
    {
        private const char ADDRESS_SPACER = ';';
        private const char COMMAND_END = '\r';

        /*------------------------------------------------------------------------------------------------*/
        /* ExtractInt32
         * 
         * extracts an Int32 value from a provided string that starts with MULTIPLE prefaces
         */
        public static int ExtractInt32(string response, object[] prefaces, bool returnOnMissingPreface)
        {
            int index1;
            int index2;
            // Each preface except the last trims the response so it starts where that preface
            // first occurs, and the next search begins there. For example, prefaces {"A","B"} on
            // "xB A B=7" trim to "A B=7", so the B found is the one after A, and the result is 7.
            for (int i = 0; i < prefaces.Length - 1; i++)
            {
                index1 = response.IndexOf((string)prefaces[i]);
                if (index1 < 0)
                {
                    // With returnOnMissingPreface set, a missing preface returns 0, which cannot
                    // be told apart from a parsed zero.
                    if (returnOnMissingPreface)
                    { return 0; }
                    else
                    {
                        throw new FormatException("preface[" + i + "] not found!");
                    }
                }
                response = response.Substring(index1);
            }

            index1 = response.IndexOf((string)prefaces[prefaces.Length - 1]);

            if (index1 < 0)
            {
                if (returnOnMissingPreface)
                { return 0; }
                else
                {
                    throw new FormatException("last preface not found!");
                }
            }

            // Moves past the last preface so the scan starts on the text that follows it.
            index1 += ((string)prefaces[prefaces.Length - 1]).Length;

            // Any non-digit, non-minus characters after the preface are skipped. A '-' counts as
            // part of the number only as its sign, so a run like "5-3" gives 5.
            while (index1 < response.Length && !char.IsDigit(response[index1]) && response[index1] != '-')
            { index1++; }

            index2 = index1;
            // Collects a run of digits, accepting '-' only as the first character of that run.
            while (index2 < response.Length && (char.IsDigit(response[index2]) || (index2 == index1 && response[index2] == '-')))
            { index2++; }

            // If no digits follow the preface, the run is empty and the method returns 0. A lone
            // '-' is passed to Int32.Parse, which throws FormatException, and a value outside the
            // Int32 range throws OverflowException. Parsing uses the culture named by the
            // configuration's DocCultureName.
            if (index1 != index2)
            { return Int32.Parse(response.Substring(index1, index2 - index1), CultureInfo.GetCultureInfo(ConfigurationIO.ConfigIO.DocCultureName).NumberFormat); }

            return 0;
        }

        /// <summary>
        /// Narrows the reply by the same preface chain as ExtractInt32, skips leading spaces, and
        /// returns the text up to the next space. For example, "NAME: foo bar" with preface "NAME:"
        /// gives "foo". Only ' ' ends the word, so a trailing '\r' stays in it. A missing preface
        /// returns "" when returnOnMissingPreface is set.
        /// </summary>
        public static string ExtractString(string response, object[] prefaces, bool returnOnMissingPreface)
        {
            int index1;
            int index2;
            for (int i = 0; i < prefaces.Length - 1; i++)
            {
                index1 = response.IndexOf((string)prefaces[i]);
                if (index1 < 0)
                {
                    if (returnOnMissingPreface)
                    { return ""; }
                    else
                    {
                        throw new FormatException("preface[" + i + "] not found");
                    }
                }
                response = response.Substring(index1);
            }
            index1 = response.IndexOf((string)prefaces[prefaces.Length - 1]);
            if (index1 < 0)
            {
                if (returnOnMissingPreface)
                { return ""; }
                else
                {
                    throw new FormatException("last preface not found");
                }
            }

            index1 += ((string)prefaces[prefaces.Length - 1]).Length;
            while (index1 < response.Length && response[index1] == ' ')
            { index1++; }
            index2 = index1;
            while (index2 < response.Length && response[index2] != ' ')
            { index2++; }

            return response.Substring(index1, index2 - index1);
        }

        /// <summary>
        /// The make functions turn a bare command, plus a value for writes, into the string sent to
        /// the node. TransmitFunction sends that string and returns the node's reply.
        /// </summary>
        public delegate string CreateReadCommandFunction(string command, ConfigurationIO.NodeContactInfo contactInfo);
        public delegate string CreateWriteCommandFunction(string command, object value, ConfigurationIO.NodeContactInfo contactInfo);
        public delegate Object TransmitFunction(string command, ConfigurationIO.NodeContactInfo contactInfo);

        /// <summary>
        /// Exceptions from sendFunction are not caught here and reach the caller. A one-element
        /// array is formatted with makeReadCommand whatever the read flag is, and its reply is
        /// returned on its own rather than in an array.
        /// </summary>
        public static Object SendCommand(Object[] commands, bool read, ConfigurationIO.NodeContactInfo contactInfo, CreateReadCommandFunction makeReadCommand, CreateWriteCommandFunction makeWriteCommand, TransmitFunction sendFunction)
        {
            if (commands.Length != 1)
            {
                List<Object> returnObjects = new List<Object>();

                if (read)
                {
                    foreach (Object cmd in commands)
                    {
                        string readCommand = makeReadCommand(cmd as String, contactInfo);
                        returnObjects.Add(sendFunction(readCommand, contactInfo));
                    }
                }
                else//write
                {
                    // Steps through command/value pairs, and any trailing element without a
                    // partner is ignored. For example, {"A",1,"B",2} sends two writes and returns
                    // two replies.
                    for (int i = 0; i < commands.Length - 1; i += 2)
                    {
                        string writeCommand = makeWriteCommand(commands[i] as String, commands[i + 1], contactInfo);
                        returnObjects.Add(sendFunction(writeCommand, contactInfo));
                    }
                }

                return returnObjects.ToArray();
            }
            else
            { return sendFunction(makeReadCommand(commands[0] as String, contactInfo), contactInfo); }
        }

        public static Object[] SendCommands(Object[][] unformattedCommands, bool[] read, ConfigurationIO.NodeContactInfo contactInfo, CreateReadCommandFunction makeReadCommand, CreateWriteCommandFunction makeWriteCommand, TransmitFunction sendFunction, out bool[] completed)
        {
            //Format Commands
            Object[][] formattedCommands = new Object[unformattedCommands.Length][];

            for (int i = 0; i < unformattedCommands.Length; i++)
            {
                formattedCommands[i] = new object[unformattedCommands[i].Length];
                if (read[i])
                {
                    for (int j = 0; j < unformattedCommands[i].Length; j++)
                    {
                        formattedCommands[i][j] = makeReadCommand(unformattedCommands[i][j] as String, contactInfo);
                    }
                    
                }
                else
                {
                    // Each formatted write goes at the even index of its pair and the odd slots
                    // stay null, so later loops can find commands at the same positions.
                    for (int j = 0; j < unformattedCommands[i].Length - 1; j += 2)
                    {
                        formattedCommands[i][j] = makeWriteCommand( unformattedCommands[i][j] as String, unformattedCommands[i][j + 1], contactInfo);
                    }
                }
            }

            Object[] returnObjects = new Object[formattedCommands.Length];
            completed = new bool[formattedCommands.Length];

            // The list is kept sorted by inserting at the complement of BinarySearch's miss index.
            // A command that appears in several groups is therefore stored, and later sent, only
            // once. For example, two groups that both read "X" send "X" a single time.
            List<String> toSet = new List<string>();//minimize the number of times we access each value

            //add each command that does not exist
            for (int i = 0; i < formattedCommands.Length; i++)
            {
                if (read[i])
                {

                    for (int j = 0; j < formattedCommands[i].Length; j++)
                    {
                        int index = toSet.BinarySearch(formattedCommands[i][j] as String);
                        if (index < 0)
                        { toSet.Insert(~index, formattedCommands[i][j] as String); }
                    }
                }
                else//write
                {

                    for (int j = 0; j < formattedCommands[i].Length - 1; j += 2)
                    {
                        int index = toSet.BinarySearch(formattedCommands[i][j] as String);
                        if (index < 0)
                        { toSet.Insert(~index, formattedCommands[i][j] as String); }
                    }
                }
            }

            //do it
            Dictionary<String, Object> commandVals = new Dictionary<string,object>();
            var enumer = toSet.GetEnumerator();
            int sentCount = 0;
            // The enumerator must be advanced once before Current is valid. sentCount bounds the
            // loop, so MoveNext's result is not needed.
            enumer.MoveNext();
            // Commands go out in sorted string order, not in the caller's order. When a send
            // throws, the loop ends, and that command and all later ones have no entry in
            // commandVals.
            while (sentCount < toSet.Count)
            {
                var cmd = enumer.Current;
                try
                { commandVals.Add(cmd, sendFunction(cmd, contactInfo)); }
                catch (Exception)
                {
                    break;
                }
                sentCount++;
                enumer.MoveNext();
            }

            for (int j = 0; j < returnObjects.Length; j++)
            {
                // A group with more than one element returns an array of replies. A one-element
                // group returns its reply on its own.
                if (formattedCommands[j].Length > 1)
                {
                    Object[] toAdd;
                    Object reply;
                    if (read[j])
                    {
                        toAdd = new Object[formattedCommands[j].Length];
                        for (int i = 0; i < formattedCommands[j].Length; i++)
                        {
                            // Filling stops at the first command with no reply, and the slots
                            // after it stay null. completed[j] is set as soon as one reply is
                            // found, so it marks a group that has at least its first reply.
                            if (!commandVals.TryGetValue(formattedCommands[j][i] as String, out reply))
                            { break; }
                            completed[j] = true;
                            toAdd[i] = reply;
                        }
                    }
                    else//write
                    {
                        // There is one result slot per pair: k moves over command positions and l
                        // over result slots. For example, four elements give two replies.
                        toAdd = new Object[formattedCommands[j].Length/2];
                        int k = 0, l = 0;
                        while (k < formattedCommands[j].Length-1)
                        {
                            if (!commandVals.TryGetValue(formattedCommands[j][k] as String, out reply))
                            { break; }
                            completed[j] = true;
                            toAdd[l] = reply;
                            k += 2; l++;
                        }
                    }
                    returnObjects[j] = toAdd;
                }
                else
                {
                    // If this command has no stored reply, returnObjects[j] stays null and
                    // completed[j] stays false.
                    Object res;
                    if (commandVals.TryGetValue(formattedCommands[j][0] as String, out res))
                    {
                        completed[j] = true;
                        returnObjects[j] = res;
                    }
                }
            }

            return returnObjects;
        }

    }
}
