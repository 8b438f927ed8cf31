using System;
using System.Collections.Generic;
using System.Reflection;

using OPCToolKitWrapper;

using RalreTo_Common;

namespace ZalnoLio
{	
	/// <summary>
	/// A server-side item in the address space
	/// </summary>
	public class Item : ICloneable
	{
		//This enables casting of all sub-classes as their real type, and the ability to differentiate items from tags.

		//Items are intended for use as data definition entities (no OPC Server data value available)

		//Tags are for incorporation into the actual addres space, and have extensions for opc value access.
		
		protected ItemTypes m_type;

		//The item properties
		private string m_dataType;
		private OPCWrapper m_toolkit;	//The data toolkit
		private Channel m_channel;		//The parent channel of this item
		private Node m_node;	//This item's node
		private string m_description;	//The description of the item
		private string m_units;	//The units descriptor for the item

		/// <summary>
		/// The name of this item
		/// </summary>
		private RalreTo_Common.NameStrings m_name;
		/// <summary>
		/// Each m_is flag records whether its field was ever set. The setters raise them, and
		/// nothing after init lowers them.
		/// </summary>
		private bool m_isName;

		/// <summary>
		/// The value of this item
		/// </summary>
		private object m_value;
		private bool m_isValue;

		/// <summary>
		/// The date and time stamp of the item
		/// </summary>
		private System.DateTime m_time;
		private bool m_isTime;

		/// <summary>
		/// The OPC quality of the item
		/// </summary>
		private OPCToolKitWrapper.OPC_Quality m_quality;

		/// <summary>
		/// True if this item is defined as writable
		/// </summary>
		private bool m_writable;

		/// <summary>
		/// The read and write access levels for this item. (These are optional)
		/// </summary>
		private uint m_readAccessLevel, m_writeAccessLevel;
		private bool m_isAccessLevels;

		/// <summary>
		/// True if this item currently exists in an OPC address space
		/// </summary>
		private bool m_created;
		internal IntPtr m_handle;

		// Maps parameter strings to their corresponding member variables using reflection.
		private Dictionary<string, FieldInfo> m_runtimeParameters = 
			new Dictionary<string, FieldInfo>();

		private Dictionary<string, FieldInfo> m_configurationParameters =
			new Dictionary<string, FieldInfo>();

		public Item(OPCWrapper OPCToolKit)
		{
			init(OPCToolKit);
		}


		public Item(OPCWrapper OPCToolKit, string channelName, string radioName, string itemName, char qualifier)
		{
			init(OPCToolKit);
			
			Name = new RalreTo_Common.NameStrings(channelName, radioName, itemName, qualifier);
		}

		public Item(OPCWrapper OPCToolKit, NameStrings itemName)
		{
			init(OPCToolKit);
			
			Name = itemName;
		}

		public Item(OPCToolKitWrapper.OPCWrapper OPCToolKit, Node parent, string name)
		{
			init(OPCToolKit);
			this.ParentChannel = parent.ParentChannel;
			this.ParentNode = parent;
			this.Name = new NameStrings(ParentChannel.Name, parent.Name, name, parent.NameQualifier);
		}

		
		/// <summary>
		/// Create a deep copy of this item.
		/// </summary>
		/// <returns></returns>
		public virtual object Clone()
		{
			// Value and Time go through their setters, so an unset value or time stays unset on
			// the clone. The clone always reports access levels as set.
			Item i = new Item(this.m_toolkit, this.m_name);
			i.ParentChannel = this.ParentChannel;
			i.ParentNode = this.ParentNode;
			i.Description = Description;
			i.Units = Units;
			i.DataType = DataType;
			i.Value = Value;
			i.Time = Time;
			i.Quality = Quality;
			i.Writable = Writable;
			i.SetAccessLevels(ReadAccessLevel, WriteAccessLevel);

			// A created original makes the clone create its own OPC tag under the same full name.
			if (Created)
				i.Create();
			return i;
		}

		public virtual bool Create()
		{
			// Creating again first removes the existing tag. If that removal fails, nothing is
			// created and m_created stays true.
			if (m_created)
			{
				if (!Remove())
				{
					return false;
				}
			}
			m_handle = m_toolkit.DoCreateTag(m_name.FullName(), m_value, m_quality, m_writable);
			// The toolkit returns a zero handle on failure, and m_created then stays false.
			if (m_handle.ToInt64() != 0)
			{
				m_created = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Update this item's value and quality in the OPC address space
		/// </summary>
		/// <param name="useTime">
		/// If the item's timestamp is true, and this is true, use that stamp for the write time.
		/// Otherwise, or if this is false, the time is assumed to be the time of the write
		/// </param>
		public virtual bool Write(bool useTime)
		{
			if (m_created)
			{
				// The stored stamp is used only if one was ever set. Otherwise the write time
				// applies.
				if (useTime && m_isTime)
				{
					return m_toolkit.DoUpdateTagWithTimeStamp(m_handle, m_value, m_quality, m_time);
				}
				else
				{
					return m_toolkit.DoUpdateTag(m_handle, m_value, m_quality);
				}
			}
			else
			{
				throw new UninitializedItemException("Item is not created. You must create this item before you can set its properties.");
			}
		}

		public virtual bool SetProperties(uint PropertyID, string Description, object Value)
		{
			if (m_created)
			{
				return m_toolkit.DoSetTagProperties(m_handle, PropertyID, Description, Value);
			}
			else
			{
				throw new UninitializedItemException("Item is not created. You must create this item before you can set its properties.");
			}
		}

		/// <summary>
		/// Read this item's value and quality in the OPC address space
		/// </summary>
		/// <param name="useTime">If this is true, retrieve the time stamp along with value and quality</param>
		public virtual bool Read(bool useTime)
		{
			if (m_created)
			{
				if (useTime)
				{
					return m_toolkit.DoReadTagWithTimeStamp(m_handle, out m_value, out m_quality, out m_time);
				}
				else
				{
					// Without a timestamp only the value is refreshed, and quality and time keep
					// their old values.
					return m_toolkit.DoReadTag(m_handle, out m_value);
				}
			}
			else
			{
				throw new UninitializedItemException("Item is not created. You must create this item before you can set its properties.");
			}
		}
		/// <summary>
		/// Begin a bulk write operation
		/// </summary>
		/// <param name="OnOff">True to enable, False to disable</param>
		/// <returns>True for success, false if fails</returns>
		public virtual bool SuspendUpdates(bool OnOff)
		{
			if (m_created)
			{
				return m_toolkit.DoSuspendTagUpdates(m_handle, OnOff);
			}
			else
			{
				throw new UninitializedItemException("Item is not created. You must create this item before you can suspend updates on it.");
			}
		}
		/// <summary>
		/// Removes the item from the OPC address space
		/// </summary>
		public virtual bool Remove()
		{
			// Returns false both for an item that was never created and for a failed removal.
			// m_created clears only on success.
			if (m_created)
			{
				if (m_toolkit.DoRemoveTag(m_handle))
				{
					m_created = false;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Search the passed list of parameters and replace any strings that name a '#' parameter with
		/// the corresponding data.
		/// </summary>
		/// <param name="parameters">The list of parameters to search. May contain objects or nested arrays.</param>
		public virtual void InitConfigurationParameters(object[] parameters)
		{
			// Edits the array in place, so '#' names are resolved once, when the parameters are
			// set. Elements must be non-null, and nested arrays must cast to object[], or this
			// throws.
			for (int i = 0; i < parameters.Length; ++i)
			{
				// If '#' is contained in the parameter, then we replace it with the corresponding
				// data value held by this item's member variables.
				if (parameters[i].GetType().Name == "String")
				{
					FieldInfo fi;
					// Only an exact match replaces the string. For example, "#units" becomes the
					// current m_units, and any other string stays as it is.
					if (m_configurationParameters.TryGetValue(parameters[i] as string, out fi))
					{
						parameters[i] = fi.GetValue(this);
					}
				}

				// If we encounter a nested array of parameters, call into that array recursively to
				// take care of any format specifications it may contain.
				else if(parameters[i].GetType().IsArray)
				{
					InitConfigurationParameters(parameters[i] as object[]);
				}
			}
		}

		/// <summary>
		/// Copy the passed list of parameters and replace any strings that name a '%' parameter with
		/// the corresponding data.
		/// </summary>
		/// <param name="parameters">The list of parameters to search. May contain objects or nested arrays.</param>
		/// <returns>An array containing the formatted parameters.</returns>
		public virtual object[] ReplaceRuntimeParameters(object[] parameters)
		{
			// Works on copies at every level, so the caller's arrays keep their '%' names for the
			// next call. The same non-null rule applies.
			object[] ret = new object[parameters.Length];
			parameters.CopyTo(ret, 0);
			for (int i = 0; i < ret.Length; ++i)
			{
				if (ret[i].GetType().Name == "String")
				{
					FieldInfo fi;
					if (m_runtimeParameters.TryGetValue(ret[i] as string, out fi))
					{
						ret[i] = fi.GetValue(this);
					}
				}
				else if (ret[i].GetType().IsArray)
				{
					ret[i] = ReplaceRuntimeParameters(ret[i] as object[]);
				}
			}
			return ret;
		}

		/// <summary>
		/// Place a command response into the first slot of the parameter list
		/// </summary>
		public static void InsertCommandResponse(object response, object[] parameters)
		{
			// With an empty list, the response is dropped.
			if (parameters.Length > 0)
			{
				parameters[0] = response;
			}
		}

		public virtual void SetBadQuality()
		{
			// An item that has ever had a value reports last-known quality. One that never had a
			// value reports not connected.
			if (m_isValue)
			{
				Quality = OPC_Quality.OPC_QUALITY_LAST_KNOWN;
				return;
			}
			Quality = OPC_Quality.OPC_QUALITY_NOT_CONNECTED;
		}

		public virtual void SetGoodQuality()
		{
			Quality = OPC_Quality.OPC_QUALITY_GOOD;
		}

		public virtual bool IsHandle(IntPtr testHandle)
		{
			return testHandle == m_handle;
		}

		public OPCWrapper ToolKit
		{
			get
			{
				return m_toolkit;
			}
		}

		public Channel ParentChannel
		{
			get
			{
				return m_channel;
			}
			set
			{
				m_channel = value;
			}
		}

		public Node ParentNode
		{
			get
			{
				return m_node;
			}
			set
			{
				m_node = value;
			}
		}

		public IntPtr Handle
		{
			get
			{
				return m_handle;
			}
		}

		public bool IsName
		{
			get
			{
				return m_isName;
			}
		}

		public NameStrings Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_isName = true;
				m_name = value;
			}
		}

		public string FullName
		{
			get
			{
				return m_name.FullName();
			}
		}

		public string ItemName
		{
			get
			{
				return m_name.itemName;
			}
		}

		public string Description
		{
			get
			{
				return m_description;
			}
			set
			{
				m_description = value;
			}
		}

		public string Units
		{
			get
			{
				return m_units;
			}
			set
			{
				m_units = value;
			}
		}

		public bool IsValue
		{
			get
			{
				return m_isValue;
			}
		}

		public object Value
		{
			get
			{
				return m_value;
			}
			set
			{
				// Null is ignored, so once set, a value can't be cleared and IsValue stays true.
				if (value != null)
				{
					m_value = value;
					m_isValue = true;
				}
			}
		}

		public OPC_Quality Quality
		{
			get
			{
				return m_quality;
			}
			set
			{
				m_quality = value;
			}
		}

		public bool Writable
		{
			get
			{
				return m_writable;
			}
			set
			{
				m_writable = value;
			}
		}

		public bool IsTime
		{
			get
			{
				return m_isTime;
			}
		}

		public DateTime Time
		{
			get
			{
				return m_time;
			}
			set
			{
				// DateTime.MinValue, which is also the unset default, is ignored.
				if (!value.Equals(DateTime.MinValue))
				{
					m_time = value;
					m_isTime = true;
				}
			}
		}

		public bool AreAccessLevels
		{
			get
			{
				return m_isAccessLevels;
			}
		}

		public void SetAccessLevels(uint read, uint write)
		{
			m_readAccessLevel = read;
			m_writeAccessLevel = write;
			m_isAccessLevels = true;
		}

		public uint ReadAccessLevel
		{
			get
			{
				return m_readAccessLevel;
			}
		}

		public uint WriteAccessLevel
		{
			get
			{
				return m_writeAccessLevel;
			}
		}

		public string DataType
		{
			get
			{
				return m_dataType;
			}
			set
			{
				m_dataType = value;
			}
		}

		public ItemTypes Type
		{
			get
			{
				return m_type;
			}
		}

		public bool Created
		{
			get
			{
				return m_created;
			}
		}

		public override string ToString()
		{
			return string.Format("Name = {0}, type = {1}, value = {2}, quality = {3}, presented = {4}",
				m_name, m_type, m_value, m_quality, m_created);
		}

		private void init(OPCWrapper tk)
		{
			m_type = ItemTypes.ITEM;
			m_toolkit = tk;
			Quality = OPC_Quality.OPC_QUALITY_UNCERTAIN;
			Writable = false;
			m_isName = false;
			m_isValue = false;
			m_isTime = false;
			m_isAccessLevels = false;
			m_created = false;

			// Register every member variable under its name without the "m_" prefix.
			BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
			// Using typeof(Item) rather than GetType() means only Item's own fields are
			// registered, never a subclass's such as Tag's. NonPublic includes the protected
			// m_type and internal m_handle. Both dictionaries already exist here because of their
			// initializers.
			FieldInfo[] fields = typeof(Item).GetFields(flags);
			foreach (FieldInfo fi in fields)
			{
				// Every field name must have a two-character prefix. For example, m_units is
				// registered as "%units" and "#units".
				string key = fi.Name.Remove(0, 2);
				m_runtimeParameters.Add('%' + key, fi);
				m_configurationParameters.Add('#' + key, fi);
			}
		}

	}
}
