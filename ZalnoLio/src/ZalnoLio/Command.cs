using System;
using System.Reflection;
using OPCToolKitWrapper;

namespace ZalnoLio
{
	/// <summary>
	/// An item that runs a command on its radio when an OPC client writes 1 to it. Its value is 0
	/// after a command that worked and -1 after one that failed.
	/// </summary>
	public class Command : Item
	{
		private object[] m_sendCommand;	//The strings sent to run the command
		private object[] m_receiveCommand;	//The strings sent to read the command's result
		private MethodInfo m_receiveFunction;	//The function that processes the result
		private object[] m_receiveParameters;	//Parameters for the receive function

		public Command(OPCWrapper OPCToolKit, string channelName, string radioName, string itemName, char qualifier) : base(OPCToolKit, channelName, radioName, itemName, qualifier)
		{
			this.m_type = ItemTypes.COMMAND;
		}

		public MethodInfo GetReceiveFunction()
		{
			return m_receiveFunction;
		}

		public object[] GetReceiveParameters()
		{
			return m_receiveParameters;
		}

		public void SetReceiveFunction(MethodInfo function, object[] parameters)
		{
			// The same rules as Tag.SetReadFunction apply; a command without a receive function
			// keeps null parameters and is never sent.
			m_receiveParameters = null;
			if (parameters != null)
			{
				m_receiveParameters = new object[parameters.Length];
				parameters.CopyTo(m_receiveParameters, 0);
				this.InitConfigurationParameters(m_receiveParameters);
			}
			m_receiveFunction = function;
		}

		/// <summary>
		/// Run the command through the parent channel.
		/// </summary>
		public bool ExecuteCommand(bool updateOPC)
		{
			return ParentChannel.SendCommand(this, updateOPC);
		}

		public object[] SendCommand
		{
			get
			{
				return m_sendCommand;
			}
			set
			{
				m_sendCommand = value;
			}
		}

		public object[] ReceiveCommand
		{
			get
			{
				return m_receiveCommand;
			}
			set
			{
				m_receiveCommand = value;
			}
		}
	}
}
