using System;
using System.Collections.Generic;
using OPCToolKitWrapper;
using RalreTo_Common;
using System.Reflection;

namespace ZalnoLio
{
	public class Tag : Item
	{
		private object[] m_readCommand;	//The strings on the tag for formatting read command only
		private object[] m_writeCommand;	//The strings on the tag for formatting write command only
		private MethodInfo m_readFunction;	//Name of the function to execute to read data
		private object[] m_readParameters;	//Parameters for the read function
		private MethodInfo m_writeFunction;	//Name of the function to execute to write data
		private object[] m_writeParameters;	//Parameters for the write function

		/// <summary>
		/// In all three alarm arrays, the index order is LoLo, Lo, Hi, HiHi.
		/// </summary>
		private float[] m_alarms = new float[4];	//The alarms iff present
		private uint[] m_severity = new uint[4];	//The alarm severities iff present
		private bool[] m_enabled = new bool[4];	//The enabled alarms iff present
		private bool m_isAlarms;

		private int m_updateRate;	//The rate at which updates are polled in milliseconds

		private bool m_log;	//True if the tag should be logged in the radio logbook
		private bool m_OPCRequest; //True if read was OPC Initiated, false if radio was initiated

		public Tag(OPCWrapper OPCToolKit) : base(OPCToolKit)
		{
			this.m_type = ItemTypes.TAG;
		}

		public Tag(OPCWrapper OPCToolKit, string channelName, string radioName, string itemName, char qualifier) : base(OPCToolKit, channelName, radioName, itemName, qualifier)
		{
			this.m_type = ItemTypes.TAG;
		}

		public Tag(OPCWrapper OPCToolKit, NameStrings itemName) : base(OPCToolKit, itemName)
		{
			this.m_type = ItemTypes.TAG;
		}

		public Tag(OPCToolKitWrapper.OPCWrapper OPCToolKit, Node parent, string name) : base(OPCToolKit, parent, name)
		{
			this.m_type = ItemTypes.TAG;
			m_updateRate = 0;
			m_log = false;
		}

		/// <summary>
		/// Create a deep copy of this tag.
		/// </summary>
		/// <returns></returns>
		public override object Clone()
		{
            // Command arrays are handed over by reference, so the clone shares them with this tag;
            // alarm arrays are copied, and only when this tag has alarms.
            Tag t = new Tag(this.ToolKit, this.Name);
			t.ParentChannel = this.ParentChannel;
			t.ParentNode = this.ParentNode;
			t.Description = Description;
			t.Units = Units;
			t.DataType = DataType;
			t.Value = Value;
			t.Time = Time;
			t.Quality = Quality;
			t.Writable = Writable;
			t.SetAccessLevels(ReadAccessLevel, WriteAccessLevel);
			if (AreAlarms)
				t.SetAlarms((float[])Alarms.Clone(), (uint[])Severity.Clone(), (bool[])Enabled.Clone());
			// Function and parameters are set only when parameters exist, because SetReadFunction
			// needs a non-null array.
			if (GetReadParameters() != null)
				t.SetReadFunction(GetReadFunction(), GetReadParameters());
			if (GetWriteParameters() != null)
				t.SetWriteFunction(GetWriteFunction(), GetWriteParameters());
			t.ReadCommand = ReadCommand;
			t.WriteCommand = WriteCommand;
			t.m_updateRate = this.m_updateRate;
			t.m_log = this.m_log;
			if (Created)
				t.Create();
			return t;
		}

		// Mutator/Accessor
		public MethodInfo GetReadFunction()
		{
			return m_readFunction;
		}

		public object[] GetReadParameters()
		{
			return m_readParameters;
		}

		public void SetReadFunction(MethodInfo function, object[] parameters)
		{
			// Copies the top level, then replaces '#' names with this tag's current field values.
			// Later changes to those fields don't reach the stored parameters, and only fields
			// declared on Item resolve. Parameters must not be null.
			m_readParameters = new object[parameters.Length];
			parameters.CopyTo(m_readParameters, 0);
			this.InitConfigurationParameters(m_readParameters);
			m_readFunction = function;
		}

		public MethodInfo GetWriteFunction()
		{
			return m_writeFunction;
		}

		public object[] GetWriteParameters()
		{
			return m_writeParameters;
		}

		public void SetWriteFunction(MethodInfo function, object[] parameters)
		{
			// The same rules as SetReadFunction apply.
			m_writeParameters = new object[parameters.Length];
			parameters.CopyTo(this.m_writeParameters, 0);
			this.InitConfigurationParameters(m_writeParameters);
			m_writeFunction = function;
		}

		/// <summary>
		/// Update this tags read value from the radio.  
		/// This function only reads registers that are not currently subscribed to.
		/// This function does not format the read parameters and thus is extremely 
		/// quick to execute.
		/// </summary>
		/// <returns>True if this tag was successfully read</returns>
		public bool OptimizedReadFromRadio(bool updateOPC)
		{
			return ParentChannel.UpdateTag(this, updateOPC);
		}

		/// <summary>
		/// Forcefully update this tag from the radio.
		/// This function ignores the current contents of the subscribed tags.
		/// This function is not as fast as OptimizedReadFromRadio.
		/// </summary>
		/// <returns>True if this tag was successfully read</returns>
		public bool DynamicReadFromRadio(bool updateOPC)
		{
			ReplaceRuntimeParameters(m_readParameters);
			return ParentChannel.UpdateTag(this, updateOPC);
		}

		public bool WriteToRadio()
		{
			return ParentChannel.WriteTag(this);
		}

		/// <summary>
		/// The command for this tag when performing a read action
		/// </summary>
		public object[] ReadCommand
		{
			get
			{
				return m_readCommand;
			}
			set
			{
				m_readCommand = value;
			}
		}

		/// <summary>
		/// The command to perform when writing a value to the tag
		/// </summary>
		public object[] WriteCommand
		{
			get
			{
				return m_writeCommand;
			}
			set
			{
				m_writeCommand = value;
			}
		}

		/// <summary>
		/// Alarm array accessor/mutator methods
		/// </summary>
		public bool AreAlarms
		{
			get
			{
				return m_isAlarms;
			}
		}

		public bool SetAlarms(float[] setAlarms, uint[] setSeverity, bool[] setEnabled)
		{
			// All three arrays must have exactly four entries, or nothing changes and false is
			// returned. Accepted arrays are stored by reference.
			if (setAlarms.Length == 4 && setSeverity.Length == 4 && setEnabled.Length == 4)
			{
				m_alarms = setAlarms;
				m_severity = setSeverity;
				m_enabled = setEnabled;
				m_isAlarms = true;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Writes into the existing arrays, so anything sharing them sees the change.
		/// </summary>
		public void SetAlarms(float setLoLoAlarm, float setLoAlarm, float setHiAlarm, float setHiHiAlarm,
			uint setLoLoSeverity, uint setLoSeverity, uint setHiSeverity, uint setHiHiSeverity,
			bool setLoLoEnabled, bool setLoEnabled, bool setHiEnabled, bool setHiHiEnabled)
		{
			m_alarms[0] = setLoLoAlarm;
			m_alarms[1] = setLoAlarm;
			m_alarms[2] = setHiAlarm;
			m_alarms[3] = setHiHiAlarm;
			m_severity[0] = setLoLoSeverity;
			m_severity[1] = setLoSeverity;
			m_severity[2] = setHiSeverity;
			m_severity[3] = setHiHiSeverity;
			m_enabled[0] = setLoLoEnabled;
			m_enabled[1] = setLoEnabled;
			m_enabled[2] = setHiEnabled;
			m_enabled[3] = setHiHiEnabled;
			m_isAlarms = true;
		}
		public float[] Alarms
		{
			get
			{
				return m_alarms;
			}
		}
		public uint[] Severity
		{
			get
			{
				return m_severity;
			}
		}
		public bool[] Enabled
		{
			get
			{
				return m_enabled;
			}
		}

		public int UpdateRate
		{
			get
			{
				return m_updateRate;
			}
			set
			{
				m_updateRate = value;
			}
		}
		public bool Log
		{
			get
			{
				return m_log;
			}
			set
			{
				m_log = value;
			}
		}
		public bool OPCRequest
		{
			get
			{
				return m_OPCRequest;
			}
			set
			{
				m_OPCRequest = value;
			}
		}
	}
}
