/*
 * Models one radio under a channel. It builds a Tag for each tag image and a Command for each
 * command image the parent channel supplies. It then tracks which of those items are configured,
 * meaning chosen for use and, when asked, created in the OPC address space. Configure must run
 * before any member that walks m_items. Changing the name or qualifier rebuilds every item's name
 * and recreates the items that exist in the address space. Reads and updates go through the parent
 * channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OPCToolKitWrapper;
using RalreTo_Common;
using ConfigurationIO;
namespace ZalnoLio
{
    public class Node
    {
        private Channel m_ch;
        private string m_name;
        private NodeContactInfo m_contactInfo;
        /// <summary>
        /// Tags first, then commands, in the order the channel returns them. The array is null
        /// until Configure reaches the allocation.
        /// </summary>
        private Item[] m_items;
        private char m_qualifier = '.';
        /// <summary>
        /// A subset of m_items. Membership is by reference, since neither Item nor Tag overrides
        /// Equals.
        /// </summary>
        private List<Item> m_configuredItems = new List<Item>();

        /// <summary>
        /// Leaves m_items null, so Configure has to be called before the item methods or the
        /// ParentChannel setter are used.
        /// </summary>
        public Node()
        {
        }

        public Node(OPCWrapper toolkit, string newName, NodeContactInfo contactInfo, Channel parent, char qualifier, out string status)
        {
            Configure(toolkit, newName, contactInfo, parent, qualifier, out status);
        }

        /// <summary>
        /// Errors are reported through status, not thrown. The list of configured items is not
        /// cleared here.
        /// </summary>
        public void Configure(OPCWrapper toolkit, string newName, NodeContactInfo contactInfo, Channel parent, char qualifier, out string status)
        {
            try
            {
                m_qualifier = qualifier;
                m_ch = parent;
                m_name = newName;
                ContactInfo = contactInfo;

                string channelName = parent.Name;
                List<TagImage> tags = parent.GetTagImages();
                List<CommandImage> commands = parent.GetCommandImages();
                // With 3 tag images and 2 command images the array has 5 slots: tags fill indices
                // 0 to 2 and commands fill 3 and 4.
                m_items = new Item[tags.Count + commands.Count];

                int i = 0;
                foreach (TagImage tag in tags)
                {
                    Tag newItem = new Tag(toolkit, channelName, m_name, tag.name, qualifier);
                    newItem.DataType = tag.type;
                    newItem.ParentChannel = parent;
                    newItem.ParentNode = this;
                    newItem.ReadCommand = tag.readCommand;
                    newItem.WriteCommand = tag.writeCommand;
                    newItem.Quality = OPC_Quality.OPC_QUALITY_UNCERTAIN;
                    // The Value setter ignores null anyway, so IsValue stays false for a tag with
                    // no initial value.
                    if (tag.value != null)
                        newItem.Value = tag.value;
                    // SetReadFunction reads readParams.Length, so a null readParams throws and
                    // lands in the catch below.
                    newItem.SetReadFunction(tag.read, tag.readParams);
                    if (tag.write != null)
                        newItem.SetWriteFunction(tag.write, tag.writeParams);
                    // A tag is writable only when its image names a write function.
                    newItem.Writable = tag.write != null;

                    m_items[i++] = newItem;
                }
                foreach (CommandImage command in commands)
                {
                    Command newCommand = new Command(toolkit, channelName, m_name, command.name, qualifier);
                    newCommand.DataType = "Command";
                    newCommand.ParentChannel = parent;
                    newCommand.ParentNode = this;
                    newCommand.SendCommand = command.send;
                    newCommand.ReceiveCommand = command.receive;
                    newCommand.SetReceiveFunction(command.receiveFunction, command.receiveParams);
                    // Commands are always writable so that clients can send them.
                    newCommand.Writable = true;
                    m_items[i++] = newCommand;
                }
                // If any image throws, the slots after it stay null, and only status shows the
                // failure.
                status = "Radio configured successfully!";
            }
            catch (Exception ex)
            {
                // An outer message "A" with an inner message "B" gives the status "A\nB\n".
                status = ex.Message + '\n';
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    status += ex.Message + '\n';
                }
            }
        }

        /// <summary>
        /// Needs a parent channel; the channel does the work.
        /// </summary>
        public bool Update(bool updateOPC)
        {
            return m_ch.UpdateNode(this, updateOPC);
        }

        /// <summary>
        /// Returns true on the first item whose name matches, even a Command, whose log state is
        /// left unchanged.
        /// </summary>
        public bool LogTag(string name, bool log)
        {
            foreach (Item i in m_items)
            {

                if (i.Name.itemName == name)
                {
                    if (i is Tag)
                    {
                        (i as Tag).Log = log;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Items with a matching name that are already configured are skipped, and the search goes
        /// on. If every match is already configured, the result is the "not found" status.
        /// </summary>
        public Item ConfigureItem(string name, bool updateOPC, out string status)
        {
            foreach (Item i in m_items)
            {
                if (i.Name.itemName == name)
                {
                    if (!m_configuredItems.Contains(i))
                    {
                        // The item is added before Create. If creation fails it stays in the
                        // configured list but is not in the address space.
                        m_configuredItems.Add(i);
                        if (updateOPC)
                        {
                            if (!i.Create())
                            {
                                status = "Could not create OPC tag for item!";
                                return null;
                            }
                        }
                        status = "Item configured successfully!";
                        return i;
                    }
                }
            }
            status = "Item could not be configured. \n No such item not found!";
            return null;

        }

        /// <summary>
        /// Checks membership by reference. Missing items and items already configured each get
        /// their own status.
        /// </summary>
        public bool ConfigureItem(Item item, bool updateOPC, out string status)
        {
            bool found = false;
            foreach (Item tag in m_items)
            {
                if (item == tag)
                    found = true;
            }
            if (!found)
            {
                status = "Item could not be configured because it does not exist.";
                return false;
            }
            if (!m_configuredItems.Contains(item))
            {
                // As in the name overload, a failed Create leaves the item listed as configured.
                m_configuredItems.Add(item);
                if (updateOPC)
                {
                    if (!item.Create())
                    {
                        status = "Could not create OPC tag for item!";
                        return false;
                    }
                }
                status = "Item configured successfully!";
                return true;
            }
            status = "Can't configure item because it is already configured.";
            return false;
        }

        /// <summary>
        /// Returns null both when no configured item has the name and when removal from the address
        /// space fails. In the second case the item has already left the configured list.
        /// </summary>
        public Item UnconfigureItem(string name)
        {
            foreach (Item i in m_configuredItems)
            {
                if (i.Name.itemName == name)
                {
                    // Removing during foreach is only allowed because the loop returns right
                    // after; if it kept going, the enumerator would throw
                    // InvalidOperationException.
                    m_configuredItems.Remove(i);
                    if (i.Created)
                    {
                        if (!i.Remove())
                        {
                            return null;
                        }
                    }
                    return i;
                }
            }
            return null;
        }

        public bool UnconfigureItem(Item item)
        {
            // Short-circuits. An item that is not listed returns false and is never removed from
            // the address space. An item that is listed but not created returns true with no OPC
            // call.
            return m_configuredItems.Remove(item) && (!item.Created || item.Remove());
        }

        /// <summary>
        /// Renames every item after its channel, node and qualifier, and recreates those currently
        /// in the address space. Results of Remove and Create are not checked.
        /// </summary>
        public void UpdateItemNames()
        {
            foreach (Item i in m_items)
            {
                i.Name = new NameStrings(m_ch.Name, m_name, i.ItemName, m_qualifier);
                if (i.Created)
                {
                    i.Remove();
                    i.Create();
                }
            }
        }

        /// <summary>
        /// Setting the qualifier renames every item, for example channel, node and item joined by
        /// the new character.
        /// </summary>
        public char NameQualifier
        {
            get
            {
                return m_qualifier;
            }
            set
            {
                m_qualifier = value;
                UpdateItemNames();
            }
        }

        public Channel ParentChannel
        {
            get
            {
                return m_ch;
            }
            // Repoints every item but does not rename them, unlike the Name and qualifier setters.
            set
            {
                foreach (Item i in m_items)
                {
                    i.ParentChannel = value;
                }
                m_ch = value;
            }
        }

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
                UpdateItemNames();
            }
        }
        public NodeContactInfo ContactInfo
        {
            get
            {
                return m_contactInfo;
            }
            set
            {
                m_contactInfo = value;
            }
        }

        /// <summary>
        /// Returns the internal array itself, so changes the caller makes show up in this node.
        /// </summary>
        public Item[] GetItems()
        {
            return m_items;
        }
        /// <summary>
        /// Returns the live list. Changing it bypasses the Create and Remove steps of ConfigureItem
        /// and UnconfigureItem.
        /// </summary>
        public List<Item> GetConfiguredItems()
        {
            return m_configuredItems;
        }

        /// <summary>
        /// Builds a new list on each call, using reference membership in the configured list.
        /// </summary>
        public List<Item> GetUnconfiguredItems()
        {
            List<Item> ret = new List<Item>();
            foreach (Item i in m_items)
            {
                if (!m_configuredItems.Contains(i))
                {
                    ret.Add(i);
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the first item whose name matches, or null.
        /// </summary>
        public Item GetItem(string name)
        {
            foreach (Item item in m_items)
            {
                if (item.ItemName == name)
                {
                    return item;
                }
            }
            return null;
        }

        public override string ToString()
        {
            return string.Format("Name = {0}, totalItems = {1}, configuredItems = {2}",
                m_name, m_items.Length, m_configuredItems.Count);
        }


    }
}
