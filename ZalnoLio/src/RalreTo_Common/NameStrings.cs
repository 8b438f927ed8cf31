/*
 * Holds a channel, radio and item name with a separator character, and joins them in that order
 * into one string.
 */
using System;

namespace RalreTo_Common
{
    public struct NameStrings
    {
        public string channelName;
        public string radioName;
        public string itemName;
        public char qualifier;
        public NameStrings(string initChannel, string initRadio, string initItem, Char initQualifier)
        {
            channelName = initChannel;
            radioName = initRadio;
            itemName = initItem;
            qualifier = initQualifier;
        }
        public string FullName()
        {
            // With "A", "B", "C" and '.', this returns "A.B.C"; any null part is joined as an
            // empty string.
            return channelName + qualifier + radioName + qualifier + itemName;
        }
        /// <summary>
        /// Gives the same result as FullName, for a struct passed by value.
        /// </summary>
        public static string CreateFullName(NameStrings strings)
        {
            return strings.channelName + strings.qualifier + strings.radioName +
                strings.qualifier + strings.itemName;
        }
    }
}
