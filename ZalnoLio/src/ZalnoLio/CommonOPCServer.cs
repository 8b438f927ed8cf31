using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Timers;

using Microsoft.Win32;

using ConfigurationIO;

namespace ZalnoLio
{
	/// <summary>
	/// Keeps a STOPPED, PAUSED or RUNNING state in m_state, and every public step checks it before
	/// acting. All members are virtual so a derived server can replace any step. The Notify hooks
	/// are empty here, so state changes reach clients only through overrides of them.
	/// </summary>
	public class CommonOPCServer
	{
		#region Constructors
		/// <summary>
		/// Reads the server GUID and the file paths from REGISTRY_PATH. A missing value gives the
		/// fallback shown, so the GUID value must exist and parse, or construction throws in the
		/// Guid constructor. The order of m_notifyStates matters because NotifyState indexes it by
		/// the numeric state.
		/// </summary>
		public CommonOPCServer ()
		{
			// Create OPC Server interface.
			m_OPCInterface = new OPCToolKitWrapper.OPCWrapper(new Guid(Registry.GetValue(REGISTRY_PATH, "GUID", "") as string));

			// Populate notifyState function array.
			m_notifyStates = new NotifyFunction[] {new NotifyFunction(NotifyStopped), new NotifyFunction(NotifyPaused), new NotifyFunction(NotifyStarted)};

			// Create OPC item access delegates.
			m_writeNotifyDelegate	= new OPCToolKitWrapper.WriteNotifyProcess(this.WriteTagNotification);
			// Delegates given to native code are held in fields so they stay reachable for as long
			// as the callbacks are registered. A delegate held only by native code could be
			// collected by the garbage collector.
			m_requestDisconnectDelegate = new OPCToolKitWrapper.DisconnectProcess(this.DisconnectNotification);
			m_rateChangeDelegate = new OPCToolKitWrapper.RateChangeProcess(this.ItemRateNotification);
			m_itemRemovedDelegate = new OPCToolKitWrapper.ItemRemovedProcess(this.ItemRemovalNotification);

			// Determine file paths for important files.
			m_channelPath = Registry.GetValue(REGISTRY_PATH, "ChannelInfoPath", "Channels.xml") as string;
			// ChannelInfoPath feeds GetAvailableChannels. ConfigPath is both the file that
			// Configure() loads and the file that SaveConfiguration overwrites.
			m_configPath = Registry.GetValue(REGISTRY_PATH, "ConfigPath", "Configuration.xml") as string;
			m_exePath = Registry.GetValue(REGISTRY_PATH, "ExePath", "RalreTo OPC Server.exe") as string;

			// Setup timeout info for closing.
			m_configTool = new ConfigIO();
			// Field initialisers run before this body, so m_closeDelay is already two minutes
			// here. StoppedTimedOut therefore fires two minutes after StopServer asks clients to
			// leave.
			m_closingTimeout.Interval = m_closeDelay.TotalMilliseconds;
			// Elapsed runs on a thread-pool thread. AutoReset is left at its default of true, so
			// the handler repeats every interval until ShutDown stops the timer.
			m_closingTimeout.Elapsed += new ElapsedEventHandler(StoppedTimedOut);
		}
		#endregion

		#region Public Functions
		/// <summary>
		/// The Conditional attribute removes every call to this method unless DEBUG is defined. The
		/// method opens OPCEventMessages.dat beside the assembly for appending and sends native
		/// event messages to HandleEventMessage through the static eventMsgHandler delegate.
		/// </summary>
		[Conditional("DEBUG")]
		private void InitOPCEventMessageHandling()
		{
			eventLogFile = new System.IO.StreamWriter(CommonOPCServer.CreatePath("OPCEventMessages.dat"), true);
			OPCToolKitWrapper.OPCWrapper.EnableEventMsgs(eventMsgHandler);
		}

		/// <summary>
		/// Configure the server using the last known configuration file.
		/// </summary>
		public virtual void Configure()
		{
			// Load channel password.
			try
			{
				// FileMode.Open throws when the data file is absent. The catch below turns that
				// into a warning and treats the server as having no password.
				LoadPassword();
			}
			catch (Exception ex)
			{
				OPCServer.LogEntry("Failed to load password. Details: " + ex.Message, EventLogEntryType.Warning, (int)EventLogCategory.CONFIGURATION);
				m_password = null;
			}

			string configData;
			try
			{
				// Load default settings.
				m_availableChannels = m_configTool.GetAvailableChannels(m_channelPath);
				// Load returns the channel definitions, fills m_settings and hands back the
				// configuration text, which is logged after a successful load.
				m_channelConfiguration = m_configTool.Load(m_configPath, out m_settings, out configData);
			}
			catch (Exception ex)
			{
				// On any load failure, the settings fall back to these defaults before the
				// exception is rethrown. A caller that catches it still has working settings, but
				// LoadChannels is skipped, so no channels exist. updateTime and logRate are read
				// as milliseconds by the polling threads. A null logPath turns tag logging off.
				m_settings.qualifier = '.';
				m_settings.serverName = "BelveVik OPC Server";
				m_settings.updateTime = 10000;
				m_settings.vendorString = "OPC server for presenting BelveVik Radios to clients.";
				m_settings.logRate = 15000;
				m_settings.maxLogByteSize = 5242880;
				m_settings.logCreationDate = DateTime.Now;
				m_settings.docCultureName = ConfigurationIO.ConfigIO.DocCultureName;
				m_settings.logPath = null;

				throw ex;
			}
			OPCServer.LogEntry("Configuration data: " + configData, EventLogEntryType.Information, (int)EventLogCategory.CONFIGURATION);
			
			// Disconnects and replaces every channel in m_channels with channels built from
			// m_channelConfiguration.
			LoadChannels();
		}
		/// <summary>
		/// Configure the server using the supplied file.
		/// </summary>
        /// <param name="filepath">Full path to configuration file.</param>
		public virtual void Configure(string filepath)
		{
			// Replaces the configuration only when the server is STOPPED. After a successful load
			// and channel build, the new settings are saved to m_configPath, so a later
			// parameterless Configure starts from this file.
			string configData;
			// Only allow loading a new configuration file in the STOPPED state.
			if (m_state == ServerState.STOPPED)
			{
				// Update channel list if necessary.
				if (m_availableChannels.Count <= 0)
				{
					// Fetches the channel type list only when it is still empty, so a list loaded
					// earlier is reused.
					m_availableChannels = m_configTool.GetAvailableChannels(m_channelPath);
				}
				// Load the server configuration.
				m_channelConfiguration = m_configTool.Load(filepath, out m_settings, out configData);

				// Report configuration is successful.
				OPCServer.LogEntry("Configuration data: " + configData, EventLogEntryType.Information, (int)EventLogCategory.CONFIGURATION);

				// Create all the necessary objects corresponding to the configuration.
				LoadChannels();

				// Save the configuration as the new default.
				SaveConfiguration();
			}
			else
			{
				OPCServer.LogEntry("Attempted to load configuration while server paused or running...", EventLogEntryType.Warning, (int)EventLogCategory.CONFIGURATION);
				// Rejects the call in PAUSED or RUNNING state and leaves the running channels and
				// settings untouched.
				throw new Exception("Can't load configuration while server paused or running. Stop server and try again.");
			}
		}
		/// <summary>
		/// Save the server configuration to XML.
		/// </summary>
		public virtual void SaveConfiguration()
		{
			// Overwrites the default configuration file with the current settings and channel
			// definitions, including any logCreationDate that CreateNewLogStream has updated.
			m_configTool.Save(m_configPath, m_settings, m_channelConfiguration);
		}

		/// <summary>
		/// Chooses the tag log file. Its name is logPath followed by logCreationDate as
		/// month-day-year_hour.minute.second, with no zero padding, so minute 5 appears as "5".
		/// Polling threads call this while holding the lock on logPath, and that lock serialises
		/// use of the shared m_logStream.
		/// </summary>
		protected virtual void CreateNewLogStream()
		{
			if (m_settings.logPath != null)
			{
				string path = String.Format("{0}_{1}-{2}-{3}_{4}.{5}.{6}.log", m_settings.logPath, m_settings.logCreationDate.Month, m_settings.logCreationDate.Day, m_settings.logCreationDate.Year, m_settings.logCreationDate.Hour, m_settings.logCreationDate.Minute, m_settings.logCreationDate.Second);
				FileInfo info = new FileInfo(path);
				// Starts a fresh file when the file named for the stored date is missing or larger
				// than maxLogByteSize. Because the date is part of the name, resetting
				// logCreationDate to now is what creates the new file name.
				if (!info.Exists || info.Length > m_settings.maxLogByteSize)
				{
					m_settings.logCreationDate = DateTime.Now;
					path = String.Format("{0}_{1}-{2}-{3}_{4}.{5}.{6}.log", m_settings.logPath, m_settings.logCreationDate.Month, m_settings.logCreationDate.Day, m_settings.logCreationDate.Year, m_settings.logCreationDate.Hour, m_settings.logCreationDate.Minute, m_settings.logCreationDate.Second);
					if (m_logStream != null)
					{
						// Closes the previous file before opening the new one, so only one log
						// stream is ever open.
						m_logStream.Close();
					}
					m_logStream = new StreamWriter(path, true);
					// AutoFlush makes each logged line reach the file as soon as it is written.
					m_logStream.AutoFlush = true;
				}
				else if (m_logStream == null)
				{
					// Reopens the current file in append mode when no stream is open, for example
					// after ShutDown has set m_logStream to null.
					m_logStream = new StreamWriter(path, true);
					m_logStream.AutoFlush = true;
				}
			}
		}

		/// <summary>
		/// Delete the current configuration.
		/// </summary>
		public virtual void DeleteConfiguration()
		{
			// Copy channel list.
			List<Channel> tempChannelList = new List<Channel>(m_channels);
			// Works on a copy because DeleteChannel removes the channel from m_channels, and
			// changing a List while enumerating it throws InvalidOperationException.
			foreach (Channel channel in tempChannelList)
			{
				DeleteChannel(channel);
			}
		}
		/// <summary>
		/// Find a channel by name then delete it and all associating nodes and items.
		/// </summary>
		public virtual bool DeleteChannel(string channelName)
		{
			// Deletes only the first channel whose name matches exactly. It returns false, with no
			// side effects, when none matches.
			Channel channel = FindChannel(channelName);

			if (channel != null)
			{
				DeleteChannel(channel);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Delete a given channel and all associating nodes and items.
		/// </summary>
		public virtual void DeleteChannel(Channel channel)
		{
			// Disconnects the channel before its nodes and items are torn down.
			channel.Disconnect();

			// Copies the node list because DeleteNode removes each node from this channel.
			List<Node> tempNodeList = new List<Node>(channel.GetNodeList());
			foreach (Node node in tempNodeList)
			{
				DeleteNode(node);
			}

			// Removes the channel from m_channels last, after its nodes and items are gone.
			m_channels.Remove(channel);
		}
		/// <summary>
		/// Find a node by name then delete it and all associating items.
		/// </summary>
		public virtual bool DeleteNode(Channel parentChannel, string nodeName)
		{
			// Returns false without changes when the channel has no node of that name.
			Node node = parentChannel.GetNode(nodeName);

			if (node != null)
			{
				DeleteNode(node);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Delete a given node and and all associating items.
		/// </summary>
		public virtual void DeleteNode(Node node)
		{
			// Copies the item list because DeleteItem unconfigures each item from this node.
			List<Item> tempItemList = new List<Item>(node.GetConfiguredItems());
			foreach (Item item in tempItemList)
			{
				DeleteItem(item);
			}

			// Removes the node from its parent channel by name once it holds no configured items.
			node.ParentChannel.RemoveNode(node.Name);
		}
		/// <summary>
		/// Find an item by name then delete it.
		/// </summary>
		public virtual bool DeleteItem(Node parentNode, string itemName)
		{
			// Returns false without changes when the node has no item of that name.
			Item item = parentNode.GetItem(itemName);
			if (item != null)
			{
				DeleteItem(item);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Delete a given item.
		/// </summary>
		public virtual void DeleteItem(Item item)
		{
			// Removing the item from m_exposedItems means native callbacks can no longer find it
			// by handle.
			item.ParentNode.UnconfigureItem(item.ItemName);
			m_exposedItems.Remove(item);

			if (item is Tag)
			{
				Tag t = item as Tag;
				// Clearing OPCRequest and unsubscribing only queues the tag's removal. Its polling
				// thread drops it at the start of that thread's next loop.
				t.OPCRequest = false;
				if (t.UpdateRate > 0)
				{
					this.UnsubscribeTag(t);
				}
			}
		}
	
		/// <summary>
		/// Create OPC tags for all items for use by OPC server.
		/// </summary>
		public virtual void PresentConfiguration()
		{
			// Creates OPC items only for configured items not yet created, so calling this again
			// after new items are configured adds just those. m_exposedItems therefore gets no
			// duplicates.
			foreach (Channel channel in m_channels)
			{
				foreach (Node node in channel.GetNodeList())
				{
					foreach (Item item in node.GetConfiguredItems())
					{
						if (!item.Created)
						{
							item.Create();
							m_exposedItems.Add(item);
						}
					}
				}
			}
		}
		/// <summary>
		/// Remove OPC tags for all items before server exits.
		/// </summary>
		public virtual void HideConfiguration()
		{
			// Removes every created OPC item, then clears m_exposedItems, so every handle lookup
			// fails until PresentConfiguration runs again.
			foreach (Channel channel in m_channels)
			{
				foreach (Node node in channel.GetNodeList())
				{
					foreach (Item item in node.GetConfiguredItems())
					{
						if (item.Created)
						{
							item.Remove();
						}
					}
				}
			}
			m_exposedItems.Clear();
		}

		/// <summary>
		/// Set the new password used to write to this server.
		/// </summary>
		/// <param name="newPassword">The new password.</param>
		public virtual void SetPassword(System.Security.SecureString newPassword)
		{
			// An empty SecureString clears the password. SavePassword then truncates the data file
			// to nothing, and LoadPassword later reads that as no password because its first
			// ReadByte returns -1.
			if (newPassword.Length > 0)
			{
				m_password = newPassword;
			}
			else
			{
				// Clear password if given empty string.
				m_password = null;
			}
			SavePassword();
		}
		/// <summary>
		/// Check if the server is password protected.
		/// </summary>
		/// <returns>true if server password is set.</returns>
		public virtual bool IsPassword()
		{
			// The server counts as protected whenever a SecureString is stored, whatever its
			// length.
			return (m_password != null);
		}
		/// <summary>
		/// Check if a given string matches the server password.
		/// </summary>
		/// <param name="inPassword">String to check against server password.</param>
		/// <returns>true if server password is empty or strings are identical, false otherwise.</returns>
		public virtual bool CheckPassword(string inPassword)
		{
			try
			{
				// A null input matches only when no password is stored.
				if (inPassword != null)
				{
					// Create read-only secure string.
					System.Security.SecureString secInPassword = new System.Security.SecureString();
					System.CharEnumerator charEnum = inPassword.GetEnumerator();
					while (charEnum.MoveNext())
					{
						// Each character is bitwise complemented and inserted at the front. The
						// result holds the input reversed and complemented: "ab" becomes ~'b'
						// followed by ~'a'. The comparison below succeeds only when the stored
						// password holds the same transformed form.
						secInPassword.InsertAt(0, (char)~charEnum.Current);
					}
					secInPassword.MakeReadOnly();

					// Now, check secureString types...
					return CheckPassword(secInPassword);
				}
				else
				{
					return !IsPassword();
				}
			}
			catch (Exception)
			{
				// Any exception during the conversion is reported as a mismatch.
				return false;
			}
		}
		/// <summary>
		/// Check if a given string matches the server password.
		/// </summary>
		/// <param name="inPassword">SecureString to check against server password.</param>
		/// <returns>true if server password is empty or strings are identical, false otherwise.</returns>
		public unsafe virtual bool CheckPassword(System.Security.SecureString inPassword)
		{
			try
			{
				// With no stored password, every input is accepted and the method returns true
				// below.
				if (m_password != null)
				{
					// Both strings are copied to unmanaged, null-terminated UTF-16 buffers so they
					// can be compared one character at a time.
					System.IntPtr unsecurePassword = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(inPassword);
					System.IntPtr unsecureCompPassword = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(m_password);
					char* pass1Arr = (char*)unsecurePassword.ToPointer();
					char* pass2Arr = (char*)unsecureCompPassword.ToPointer();
					// The loop runs while either string still has characters. A shorter string
					// meets a differing character at its terminator: comparing "ab" with "abc"
					// fails at index 2, where '\0' differs from 'c'. Equal strings reach both
					// terminators together and fall through to true.
					for (; *pass1Arr != '\0' || *pass2Arr != '\0'; ++pass1Arr, ++pass2Arr)
					{
						if (*pass1Arr != *pass2Arr)
						{
							// Both buffers are zeroed and freed on the mismatch path as well as
							// the match path.
							System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(unsecurePassword);
							System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(unsecureCompPassword);
							return false;
						}
					}
					System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(unsecurePassword);
					System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(unsecureCompPassword);
				}
				return true;
			}
			catch (Exception)
			{
				// A conversion failure, such as a null input, is reported as a mismatch rather
				// than thrown.
				return false;
			}
		}

		/// <summary>
		/// Read the channel password from file.
		/// </summary>
		protected virtual void LoadPassword()
		{
			// The file layout is one length byte N, then N padding bytes, then a key length byte,
			// an IV length byte, the key, the IV, and the ciphertext to the end of the file.
			// SavePassword writes the same layout.
			FileStream file = new FileStream(CreatePath(DATA_FILE), FileMode.Open);
			if(!file.CanRead || !file.CanSeek)
			{
				throw new IOException("File not opened for read and seek!");
			}

			// Obtain number of byte to skip ahead for crypto data.
			int skipLength = file.ReadByte();
			// An empty file, as SavePassword writes for no password, returns with m_password
			// unchanged.
			if (skipLength < 0)
			{
				file.Close();
				return;
			}
			// Skips the random padding so the stream sits on the key length byte.
			file.Seek(skipLength, SeekOrigin.Current);

			// Get the length of the key and IV variables.
			int keyLength = file.ReadByte();
			// At end of file, ReadByte returns -1, and allocating an array of that length throws.
			// Configure catches that and logs it.
			int ivLength = file.ReadByte();
			byte[] key = new byte[keyLength];
			byte[] iv = new byte[ivLength];
			// A short key or IV read returns with m_password unchanged.
			if (file.Read(key, 0, keyLength) != keyLength)
			{
				file.Close();
				return;
			}
			if (file.Read(iv, 0, ivLength) != ivLength)
			{
				file.Close();
				return;
			}

			// Read encrypted data.
			m_password = CommonOPCServer.DecryptTextFromFile(file, key, iv);
			file.Close();
		}
		/// <summary>
		/// Save the channel password to file.
		/// </summary>
		protected virtual void SavePassword()
		{
			FileStream file = null;
			try
			{
				// FileMode.Create truncates any existing file, so a null password leaves the file
				// empty.
				file = new FileStream(CreatePath(DATA_FILE), FileMode.Create);
				if (m_password == null)
				{
					file.Close();
					return;
				}

				// Write some random bytes to the file to add some mystery as to the start of the key.
				Random rand = new Random();
				// Next(255) gives 0 to 254, so the padding length always fits the single byte
				// written before it.
				byte length = Convert.ToByte(rand.Next(255));
				byte[] randBytes = new byte[length];
				rand.NextBytes(randBytes);
				// The length byte must come first so LoadPassword knows how far to skip.
				file.WriteByte(length);
				file.Write(randBytes, 0, length);

				// Now write random key and IV
				Rijndael aesAlg = Rijndael.Create();
				// A fresh key and IV are generated on every save, so the whole file changes each
				// time.
				aesAlg.GenerateKey();
				aesAlg.GenerateIV();

				// Store length of key and IV.
				file.WriteByte(Convert.ToByte(aesAlg.Key.Length));
				// Each length is stored as one byte, which Convert.ToByte enforces by throwing for
				// values above 255.
				file.WriteByte(Convert.ToByte(aesAlg.IV.Length));

				// Store Key and IV (section above factors in 1 byte for length specification).
				file.Write(aesAlg.Key, 0, aesAlg.Key.Length);
				// The IV follows the key directly, matching the read order in LoadPassword.
				file.Write(aesAlg.IV, 0, aesAlg.IV.Length);

				// Write encrypted data.
				CommonOPCServer.EncryptTextToFile(m_password, file, aesAlg.Key, aesAlg.IV);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				if (file != null)
				{
					// Runs on every path. The file may already be closed through the crypto
					// stream, and closing a FileStream again does nothing.
					file.Close();
				}
			}
		}

		/// <summary>
		/// Decrypt a string from a given file.
		/// </summary>
		/// <param name="file">File to read data from.</param>
		/// <param name="Key">Decryption key.</param>
		/// <param name="IV">Decryption initialization vector.</param>
		/// <returns>Decrypted string read from file.</returns>
		public static System.Security.SecureString DecryptTextFromFile(System.IO.FileStream file, byte[] Key, byte[] IV)
		{
			// Create an Rijndael object with the specified key and IV.
			try
			{
				// Decrypts from the stream's current position to its end, so the caller must
				// already have read past the header.
				Rijndael rijAlg = Rijndael.Create();
				CryptoStream cstream = new CryptoStream(file, rijAlg.CreateDecryptor(Key, IV), CryptoStreamMode.Read);
				StreamReader reader = new StreamReader(cstream);
				System.Security.SecureString Data = new System.Security.SecureString();
				try
				{
					// Reads one character at a time into a SecureString, so the plaintext is never
					// built as a single managed string.
					int next = reader.Read();
					while (next >= 0)
					{
						Data.AppendChar((char)next);
						next = reader.Read();
					}
				}
				catch (Exception ex)
				{
					// A read failure, including a wrong key or bad padding, returns null.
					// LoadPassword stores that, and IsPassword then reports false.
					OPCServer.LogEntry("An error occurred: " + ex.Message, EventLogEntryType.Warning, (int)EventLogCategory.CONFIGURATION);
					return null;
				}
				finally
				{
					// Closing the reader and the crypto stream also closes the underlying file.
					reader.Close();
					cstream.Close();
				}
				// The returned string is read-only, so the stored password cannot be changed in
				// place.
				Data.MakeReadOnly();
				return Data;
			}
			catch (CryptographicException ex)
			{
				OPCServer.LogEntry("A Cryptographic error occurred while reading data file: " + ex.Message, EventLogEntryType.Warning, (int)EventLogCategory.CONFIGURATION);
				return null;
			}
			catch (Exception ex)
			{
				OPCServer.LogEntry("An error occurred while reading data file: " + ex.Message, EventLogEntryType.Warning, (int)EventLogCategory.CONFIGURATION);
				return null;
			}
		}
		/// <summary>
		/// Encrypt a message to a specified file.
		/// </summary>
		/// <param name="Data">Message to encrypt.</param>
		/// <param name="file">File to write data to.</param>
		/// <param name="Key">Encryption key.</param>
		/// <param name="IV">Encryption initialization vector.</param>
		public static unsafe void EncryptTextToFile(System.Security.SecureString Data, System.IO.FileStream file, byte[] Key, byte[] IV)
		{
			// Create an Rijndael object with the key and initialization vector.
			try
			{
				// Encrypts at the file's current position, after the header that SavePassword has
				// written.
				Rijndael rijAlg = Rijndael.Create();
				CryptoStream cstream = new CryptoStream(file, rijAlg.CreateEncryptor(Key, IV), CryptoStreamMode.Write);
				StreamWriter writer = new StreamWriter(cstream);
				try
				{
					// Copies the SecureString to an unmanaged null-terminated buffer and writes
					// each character up to the terminator.
					System.IntPtr password = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(Data);
					char* nextChar = (char*)password.ToPointer();

					while (*nextChar != '\0')
					{
						writer.Write(*nextChar);
						++nextChar;
					}

					// Zeroes the unmanaged copy before freeing it.
					System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(password);
				}
				catch (Exception ex)
				{
					// Errors go only to the console and are not rethrown, so SavePassword
					// completes as if the write succeeded.
					Console.WriteLine("An error occurred: {0}", ex.Message);
				}
				finally
				{
					// Closing the writer and the crypto stream flushes the final padded block to
					// the file. Until then the ciphertext is incomplete.
					writer.Close();
					cstream.Close();
				}
			}
			catch (CryptographicException ex)
			{
				// A cryptographic or access error is written to the console and swallowed.
				Console.WriteLine("A Cryptographic error occurred: {0}", ex.Message);
			}
			catch (UnauthorizedAccessException ex)
			{
				Console.WriteLine("A file error occurred: {0}", ex.Message);
			}
		}

		/// <summary>
		/// Shut down server and exit.
		/// </summary>
		public virtual void Disconnect()
		{
			// NotifyDisconnect runs even when ShutDown returns false.
			ShutDown();
			NotifyDisconnect();
		}
		/// <summary>
		/// Start server operation.
		/// </summary>
		/// <returns>true if successful, false otherwise</returns>
		public virtual bool StartServer()
		{
			// The pause flag is cleared first so threads resumed below do not block again at the
			// top of their loop.
			m_pauseThreads = false;
			switch (m_state)
			{
				// From STOPPED, the native server is initialised with updateTime, vendor text and
				// the callbacks. The state is set to RUNNING, and then channels are connected,
				// tags subscribed and OPC items created.
				case ServerState.STOPPED:
					try
					{
                        m_closing = false;
						// Initialize independent server.
						if (!m_OPCInterface.DoInitWTOPCsvr(m_settings.updateTime))
						{
							// Initialisation failure leaves the state STOPPED and returns false
							// without sending a notification.
							OPCServer.LogEntry("Could not initialize OPC for server connection!", EventLogEntryType.Error, (int)EventLogCategory.OPC);
							return false;
						}

						m_OPCInterface.DoSetVendorInfo(m_settings.vendorString);

						// Enable notifications.
						OPCToolKitWrapper.OPCWrapper.EnableWriteNotification(m_writeNotifyDelegate, Convert.ToInt32(true));
						// The disconnect, rate and removal callbacks route to
						// DisconnectNotification, ItemRateNotification and
						// ItemRemovalNotification.
						OPCToolKitWrapper.OPCWrapper.EnableDisconnectNotification(m_requestDisconnectDelegate);
						OPCToolKitWrapper.OPCWrapper.EnableRateNotification(m_rateChangeDelegate);
						OPCToolKitWrapper.OPCWrapper.EnableItemRemovalNotification(m_itemRemovedDelegate);

						// Set server state to RUNNING.
						m_state = ServerState.RUNNING;

						// Connect all configured channels.
						Tag tag;
						foreach (Channel channel in m_channels)
						{
							// Channels that CreateChannel already connected are not connected
							// again.
							if (!channel.IsConnected())
							{
								channel.Connect();
							}
							// Subscribe log enabled tags to update function.
							foreach (Node node in channel.GetNodeList())
							{
								foreach (Item item in node.GetConfiguredItems())
								{
									if (item is Tag)
									{
										tag = item as Tag;
										// Each tag is evaluated at logRate. At start OPCRequest is
										// false, so a logged tag is subscribed at logRate,
										// starting a thread for that rate if none exists, and an
										// unlogged tag stays at UpdateRate 0.
										UpdateSubscription(tag, Convert.ToInt32(m_settings.logRate));
									}
								}
							}
						}

						// Create an OPC tag for every configured item.
						PresentConfiguration();
					}
					catch (Exception ex)
					{
						throw ex;
					}
					break;
				// Paused polling threads are blocked joining themselves. Interrupt makes them
				// throw ThreadInterruptedException, which UpdateFunction catches, and they loop on
				// with m_pauseThreads now false.
				case ServerState.PAUSED:
					// Interrupt and resume all subscribed threads.
					lock (m_updateThreads)
					foreach (UpdateThread update in m_updateThreads.Values)
					{
						update.thread.Interrupt();
					}

					// Set server state to RUNNING.
					m_state = ServerState.RUNNING;
					break;
				default:
					// A call while already RUNNING returns false and sends no notification.
					return false;
			}

			NotifyStarted();
			return true;
		}
		/// <summary>
		/// Pause server operation.
		/// </summary>
		/// <returns>true if successful, false otherwise</returns>
		public virtual bool PauseServer()
		{
			if (m_state == ServerState.RUNNING)
			{
				// Each polling thread checks this flag at the top of its loop, so a poll already
				// in progress finishes before the thread blocks.
				m_pauseThreads = true;
				// Set server state to PAUSED.
				m_state = ServerState.PAUSED;

				// Only RUNNING can move to PAUSED. From any other state, false is returned.
				NotifyPaused();
				return true;
			}
			return false;
		}
		/// <summary>
		/// Stop server operation. Will automatically disconnect all clients and ask for disconnect notification if not done already.
		/// </summary>
		/// <returns>true if successful, false otherwise</returns>
		public virtual bool StopServer()
		{
			// Returns false when already stopped.
			if (m_state == ServerState.STOPPED)
			{
				return false;
			}
			// Disconnect and exit if no clients are connected or ignore disconnection requests.
			int numClients = m_OPCInterface.DoNumbrClientConnections();
			if (numClients > 0)
			{
				OPCServer.LogEntry("Requesting that " + numClients + " clients disconnect.", EventLogEntryType.Information, (int)EventLogCategory.GENERAL);
				m_OPCInterface.DoRequestDisconnect();
				m_closing = true;
				m_closingTimeout.Start();
				return false;
			}
			return ShutDown();
		}
		/// <summary>
		/// Runs on the timer thread. ServiceNotification lets the box appear on the active desktop
		/// without an owner window, and No is the default button. After a No answer the timer keeps
		/// running, so the question returns every interval.
		/// </summary>
		protected virtual void StoppedTimedOut(object sender, ElapsedEventArgs e)
		{
			int numClients = m_OPCInterface.DoNumbrClientConnections();

			if(MessageBox.Show(String.Format("Server has not stopped because {0} OPC clients have not disconnected. Would you like to disconnect these clients?", numClients), "Connected Clients", 
				MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2, MessageBoxOptions.ServiceNotification) == DialogResult.Yes)
			{
				ShutDown();
			}
		}
		public virtual bool ShutDown()
		{
			// The timer is stopped and m_closing cleared before the state check, so even a call in
			// STOPPED cancels a pending close.
			m_closingTimeout.Stop();
			m_closing = false;
			if (m_state == ServerState.STOPPED)
			{
				return false;
			}

			try
			{
				// Teardown order is channels first, then OPC items, then polling threads, then the
				// native interface.
				foreach (Channel channel in m_channels)
				{
					channel.Disconnect();
				}

				HideConfiguration();

				// Abort all polling threads.
				lock (m_updateThreads)
				{
					// Each thread's tag maps are cleared as it is aborted, and the whole map is
					// emptied. The next subscription therefore starts a new thread.
					foreach (UpdateThread thread in m_updateThreads.Values)
					{
						thread.thread.Abort();
						thread.subscribedTags.Clear();
						thread.addTags.Clear();
						thread.removeTags.Clear();
					}
					m_updateThreads.Clear();
				}

				// Shutdown server interface.
				if (!m_OPCInterface.DoUninitWTOPCsvr())
				{
					// If the native uninit fails, the method returns false with the state
					// unchanged, although channels, items and threads are already gone.
					OPCServer.LogEntry("Failed to unitialize OPC server connection!", EventLogEntryType.Error, (int)EventLogCategory.OPC);
					return false;
				}

				if (m_logStream != null)
				{
					m_logStream.Flush();
					m_logStream.Close();
					// Setting the stream to null makes CreateNewLogStream reopen the log file
					// after the next start.
					m_logStream = null;
				}

				// Set server state to STOPPED.
				m_state = ServerState.STOPPED;

				NotifyStopped();
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return true;
		}

		/// <summary>
		/// Notify all clients that server is started.
		/// </summary>
		protected virtual void NotifyStarted()
		{
		}
		/// <summary>
		/// Notify all clients that server is paused.
		/// </summary>
		protected virtual void NotifyPaused()
		{
		}
		/// <summary>
		/// Notify all clients that server is stopped.
		/// </summary>
		protected virtual void NotifyStopped()
		{
		}
		/// <summary>
		/// Notify all clients that server is disconnected.
		/// </summary>
		protected virtual void NotifyDisconnect()
		{
		}

		/// <summary>
		/// Use the internal notification function to notify all clients of the current operational state.
		/// </summary>
		public virtual void NotifyState()
		{
			// The cast must give 0 for STOPPED, 1 for PAUSED and 2 for RUNNING to match the order
			// of the NotifyStopped, NotifyPaused and NotifyStarted delegates in m_notifyStates.
			m_notifyStates[(int)m_state]();
		}
		/// <summary>
		/// Retrieve the current operational state of the server.
		/// </summary>
		public virtual ServerState GetState()
		{
			return m_state;
		}

		/// <summary>
		/// Native callback to request notification of all clients connected to server.
		/// </summary>
		/// <param name="numClients">Number of connected clients.</param>
		protected virtual void DisconnectNotification(uint numClients)
		{
			try
			{
				// Acts only after StopServer has set m_closing. numClients is unsigned, so the
				// test means exactly zero clients remain.
				if (m_closing && numClients <= 0)
				{
					ShutDown();
				}
			}
			catch (Exception)
			{
				// Exceptions are logged here and not passed back into the native caller.
				OPCServer.LogEntry("An exception occured while processing disconnect notification.", EventLogEntryType.Error, (int)EventLogCategory.OPC);
			}
		}
		/// <summary>
		/// Native callback to process tag write notifications.
		/// </summary>
		/// <param name="itemHandle">OPC item handle.</param>
		/// <param name="newValue">New write value.</param>
		/// <param name="deviceError">0 if successful, nonzero otherwise.</param>
		protected virtual void WriteTagNotification(System.IntPtr itemHandle, ref object newValue, out uint deviceError)
		{
			try
			{
				Item item;
				int writeValue;
				// An unknown handle, including one for an item not yet presented, reports device
				// error 1.
				if (FindItem(itemHandle, out item))
				{
					// A read-only item takes no write.
					deviceError = item.Writable ? 0u : 1u;
					if (item.Writable)
					{
						if (item is Tag)
						{
							Tag tag = item as Tag;
							// The old value is kept so a write the radio rejects can be rolled
							// back.
							object oldValue = tag.Value; 
							tag.Value = newValue;
							tag.SetGoodQuality();
							if (!tag.WriteToRadio())
							{
								// Nor is a value the radio did not take: the client keeps the old one.
								newValue = tag.Value = oldValue;
								deviceError = 1;
							}
							// Runs whether or not the radio accepted the value, once the tag's
							// value is final.
							tag.Write(false);
						}
						else if (item is Command)
						{
							Command cmdItem = item as Command;
							// 1 executes the command, while 0 or -1 is stored and written. Any
							// other number, such as 2, does nothing and still reports error 0. A
							// value that cannot convert throws and reports error 1 through the
							// catch.
							writeValue = Convert.ToInt32(newValue);
							if (writeValue == 1)
							{
								cmdItem.ExecuteCommand(true);
							}
							else if (writeValue == 0 || writeValue == -1)
							{
								cmdItem.Value = writeValue;
								cmdItem.Write(false);
							}
						}
						else
						{
							// Unsupported Write type...
							deviceError = 1;
							return;
						}
					}
				}
				else
				{
					deviceError = 1;
				}
			}
			catch (Exception)
			{
				OPCServer.LogEntry("An exception occured while processing write tag notification.", EventLogEntryType.Error, (int)EventLogCategory.OPC);
				// Any exception reports device error 1, so the out parameter is set on every path.
				deviceError = 1;
			}
		}
		/// <summary>
		/// Native callback to process item rate notifications.
		/// </summary>
		/// <param name="itemPtr">OPC item handle.</param>
		/// <param name="rate">New polling rate.</param>
		protected virtual void ItemRateNotification(System.IntPtr itemPtr, uint rate)
		{
			try
			{
				Item item;
				// Handles only exposed tags with a nonzero rate. Other items and a rate of zero
				// leave subscriptions as they are.
				if (!FindItem(itemPtr, out item))
				{
					return;
				}
				if (rate <= 0)
				{
					// Do nothing.
					return;
				}
				if (!(item is Tag))
				{
					// Do nothing.
					return;
				}
				// Update tag subscription.
				Tag tag = item as Tag;
				// The client request makes UpdateSubscription move the tag only to a faster rate.
				// A logged tag polled at 15000 that a client asks for at 1000 moves to the 1000
				// thread. A later request for 5000 leaves it at 1000.
				tag.OPCRequest = true;
				// Converting the unsigned rate throws for values above int.MaxValue, and that
				// exception is logged below.
				UpdateSubscription(tag, Convert.ToInt32(rate));
			}
			catch (Exception)
			{
				OPCServer.LogEntry("An exception occured while processing item rate notification.", EventLogEntryType.Error, (int)EventLogCategory.OPC);
			}
		}
		/// <summary>
		/// Native callback to process item removal notifications.
		/// </summary>
		/// <param name="hItem">OPC item handle.</param>
		/// <param name="path">OPC path.</param>
		/// <param name="name">OPC name.</param>
		protected virtual void ItemRemovalNotification(System.IntPtr hItem, string path, string name)
		{
			try
			{
				Item item;
				if (!FindItem(hItem, out item))
				{
					return;
				}
				if (!(item is Tag))
				{
					// Do nothing.
					return;
				}
				// Update tag subscription.
				Tag tag = item as Tag;
				// With the client request gone, a logged tag is resubscribed at logRate and an
				// unlogged tag is unsubscribed.
				tag.OPCRequest = false;
				UpdateSubscription(tag, Convert.ToInt32(m_settings.logRate));
			}
			catch (Exception)
			{
				OPCServer.LogEntry("An exception occured while processing item removal notification.", EventLogEntryType.Error, (int)EventLogCategory.OPC);
			}
		}

		/// <summary>
		/// Native callback to dump messages to log file.
		/// </summary>
		/// <param name="msg">Message to dump.</param>
		private static void HandleEventMessage(string msg)
		{
			// Writes to the file opened by InitOPCEventMessageHandling, the only place that
			// enables these messages.
			eventLogFile.WriteLine(DateTime.Now + ": " + msg);
		}
		#endregion

		#region Protected Functions
		/// <summary>
		/// Pass back a clone of the current configuration for inspection.
		/// </summary>
		public Channel[] GetConfiguration()
		{
			// ToArray gives a new array, so changing it leaves m_channels intact, though the
			// Channel objects themselves are shared.
			return m_channels.ToArray();
		}
		/// <summary>
		/// Load the configured channels and nodes.
		/// </summary>
		protected virtual void LoadChannels()
		{
			// Delete all current channels.
			try
			{
				// Disconnect failures are ignored so the old channels are always cleared.
				if (m_channels.Count > 0)
				{
					foreach(Channel c in m_channels)
					{
						c.Disconnect();
					}
				}
			}
			catch (Exception) {}
			m_channels.Clear();

			Channel newChannel;
			foreach (ChannelConfig cc in m_channelConfiguration)
			{
				newChannel = null;
				try
				{
					// A channel that fails is left out of m_channels. Its reason is recorded in
					// the config's Status by CreateChannel.
					newChannel = CreateChannel(cc);
				}
				catch(Exception) { }
				if (newChannel != null)
				{
					m_channels.Add(newChannel);
				}
			}
		}
		/// <summary>
		/// Instantiate a new channel, create channel interface instances. 
		/// </summary>
		/// <param name="newChannel">Channel configuration from document.</param>
		/// <returns>Newly created channel.</returns>
		protected Channel CreateChannel(ChannelConfig newChannel)
		{
			CreateChannelParameters createParams;
			List<string> errors;
			// Status is rebuilt on each attempt from loader errors, the success text or the
			// exception text.
			newChannel.Status = "";
			// Search database of available channels for configured channel type.
			string assemblyPath;
			// m_availableChannels maps a channel type name to the assembly that implements it. An
			// unknown type is logged and gives null.
			if (m_availableChannels.TryGetValue(newChannel.Type, out assemblyPath))
			{
				try
				{
					// Create channel interface.
					m_configTool.InstantiateChannel(assemblyPath, out createParams, out errors);

					// Report failures.
					foreach (String error in errors)
					{
						newChannel.Status = newChannel.Status + error + '\n';
						OPCServer.LogEntry(error, System.Diagnostics.EventLogEntryType.Warning, (int)EventLogCategory.CONFIGURATION);
					}

					// Create channel instance with appropriate constructor.
					Channel channel;
					// A null or empty version string selects the constructor without a version.
					if (createParams.version != null && createParams.version != string.Empty)
					{
						channel = new Channel(m_OPCInterface, createParams.version, createParams.channelObject, newChannel.Type);
					}
					else
					{
						channel = new Channel(m_OPCInterface, createParams.channelObject, newChannel.Type);
					}
					channel.Name = newChannel.Name;
					channel.Settings = newChannel.Settings;

					// Remember function pointers needed for client server communication.
					channel.ConnectFunction = createParams.functions.connect;
					channel.DisconnectFunction = createParams.functions.disconnect;
					channel.BatchTransmitFunction = createParams.functions.batch_transmit;
					channel.BatchStatusFunction = createParams.functions.batch_status;
					channel.TransmitCommandFunction = createParams.functions.transmit_command;

					// Tag and command images from the channel assembly are added before nodes are
					// built.
					channel.AddTagImages(createParams.tagImages);
					channel.AddCommandImages(createParams.commandImages.ToArray());

					// Add radios to channel.
					string nodeStatus;
					foreach (RadioConfig radio in newChannel.Nodes)
					{
						// nodeStatus is reused. It first receives the node's status, then each
						// tag's, and radio.TagStatus gets one entry per configured tag even when
						// no item results.
						Node newNode = new Node(m_OPCInterface, radio.Name, radio.ContactInfo, channel, m_settings.qualifier, out nodeStatus);
						radio.Status = nodeStatus;

						// Configure tags from config file.
						foreach (TagConfig tag in radio.Tags)
						{
							Item item = newNode.ConfigureItem(tag.name, false, out nodeStatus);
							if (item != null)
							{
								if (item is Tag)
								{
									Tag newTag = item as Tag;
									// Only Tag items take the log flag from the configuration.
									newTag.Log = tag.log;
								}
							}
							radio.TagStatus.Add(nodeStatus);
						}

						// Add radio to list.
						channel.AddNode(newNode);
					}

					// Connect to channel if possible.
					if (channel.Connect())
					{
						// A channel is returned only after it connects.
						newChannel.Status += "Channel created successfully!";
						return channel;
					}
					// Returning null indicates a failure to create channel.
					else
					{
						// A failed connect replaces the whole Status, so loader errors gathered
						// above are no longer in it, and the built channel is dropped.
						newChannel.Status = "Could not connect to channel " + channel.Name + " of type " + channel.Type;
						return null;
					}

				}
				catch (Exception ex)
				{
					// Report which channel failed above.
					newChannel.Status += ex.ToString();
					// Any exception while building is appended to Status, logged, and turned into
					// a null return.
					OPCServer.LogEntry(ex.ToString(), System.Diagnostics.EventLogEntryType.Warning, (int)EventLogCategory.CONFIGURATION);
					return null;
				}
			}
			else
			{
				OPCServer.LogEntry("Type \"" + newChannel.Type + "\" for channel \"" + newChannel.Name + "\" is not a valid channel type.", System.Diagnostics.EventLogEntryType.Warning, (int)EventLogCategory.CONFIGURATION);
				return null;
			}
		}

		/// <summary>
		/// Thread callback function to poll all radios for data changes.
		/// </summary>
		protected virtual void UpdateFunction(object param)
		{
			List<Tag> tagList;
			UpdateThread update;
			// Update time is polling time in milliseconds.
			int updateTime;
			// SubscribeTag starts the thread with its rate as a boxed int. updateTime from the
			// settings is used only when no int is passed.
			if (param is int)
			{
				updateTime = (int)param;
			}
			else
			{
				updateTime = Convert.ToInt32(m_settings.updateTime);
			}
			// SubscribeTag adds the UpdateThread entry before starting the thread, so the lookup
			// finds it.
			lock (m_updateThreads) m_updateThreads.TryGetValue(updateTime, out update);

			TimeSpan diff = new TimeSpan();
			while (true)
			{
				try
				{
					// Pause thread's execution if requested.
					if (m_pauseThreads)
					{
						// A thread joining itself never returns on its own. Only the Interrupt
						// from StartServer, caught at the bottom of the loop, releases it.
						System.Threading.Thread.CurrentThread.Join();
					}

					// Initialize start of this loop iteration.
					DateTime start = DateTime.Now;

					// The locks are taken in the same order, m_updateThreads then the
					// UpdateThread, as in SubscribeTag and UnsubscribeTag, so no two of them wait
					// on each other.
					Node radio;
					// Subscribing takes m_updateThreads too, so no tag is scheduled for a thread that is exiting.
					lock (m_updateThreads)
					lock (update)
					{
						// Add tags that need to be added to the update thread's list of tags.
						foreach (KeyValuePair<Node, List<Tag>> radioTags in update.addTags)
						{
							// Queued additions are merged first, so a tag both added and removed
							// in the same interval ends up removed.
							if (update.subscribedTags.TryGetValue(radioTags.Key, out tagList))
							{
								foreach (Tag tag in radioTags.Value)
								{
									tagList.Add(tag);
								}
							}
							else
							{
								// Add fresh radio list to tag collection.
								update.subscribedTags.Add(radioTags.Key, new List<Tag>(radioTags.Value));
							}
						}
						// Emptying the queues makes each request apply exactly once.
						update.addTags.Clear();

						// Remove tags that need to be removed from the update thread's list of tags.
						foreach (KeyValuePair<Node, List<Tag>> radioRemove in update.removeTags)
						{
							// A removal for a node with no subscribed list is ignored.
							if (update.subscribedTags.TryGetValue(radioRemove.Key, out tagList))
							{
								foreach (Tag tag in radioRemove.Value)
								{
									tagList.Remove(tag);
								}
								// If no tags exist for radio remove key or tag list.
								if (tagList.Count <= 0)
								{
									// A node left with no tags is dropped so it is not polled.
									update.subscribedTags.Remove(radioRemove.Key);
								}
							}
						}
						update.removeTags.Clear();

						// If no tags are being subscribed, exit this update thread gracefully.
						if (update.subscribedTags.Count <= 0)
						{
							// Thread exiting gracefully, so remove update object entry.
							m_updateThreads.Remove(updateTime);
							// The entry is removed under the same lock that SubscribeTag takes, so
							// a later subscription for this rate starts a new thread instead of
							// queueing to one that has exited.
							break;
						}
					}

					// Iterate through all radios and update list of subscribed tags.
					foreach (KeyValuePair<Node, List<Tag>> radioUpdate in update.subscribedTags)
					{
						radio = radioUpdate.Key;
						// Tags are logged only after an update that returns true, and only when a
						// log path is set.
						if (radio.ParentChannel.UpdateTags(radioUpdate.Value, radio.ContactInfo, true))
						{
							if (m_settings.logPath != null)
							{
								try
								{
									// All polling threads share m_logStream, and this lock
									// serialises their writes and any file rotation.
									lock (m_settings.logPath)
									{
										CreateNewLogStream();

										foreach (Tag tag in radioUpdate.Value)
										{
											// Only tags flagged for logging that currently hold a
											// value are written.
											if (tag.Log && tag.IsValue)
											{
												m_logStream.WriteLine(string.Format("{0}: {1} = {2}", DateTime.Now, tag.Name.FullName(), tag.Value.ToString()));
											}
										}
									}
								}
								catch (Exception ex)
								{
									// A logging failure is recorded in the event log and polling
									// goes on.
									OPCServer.LogEntry("Error occured while logging tags! Details: " + ex.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
								}
							}
						}
					}

					// Calculate time elapsed for updating tags. The time difference in milliseconds is dictated by updateTime variable.
					diff = DateTime.Now - start;
					// Sleeps for the rest of the period. With updateTime 1000 and an update taking
					// 300 ms, it sleeps 700. An update longer than 1000 ms gives no sleep, and the
					// next loop starts at once.
					if (updateTime - diff.TotalMilliseconds > 0)
					{
						System.Threading.Thread.Sleep(updateTime - Convert.ToInt32(diff.TotalMilliseconds));
					}
				}
				catch (System.Threading.ThreadInterruptedException) { }
				catch (Exception)
				{
					// A failed update leaves the tags to the next period; the thread stays with them.
					try { System.Threading.Thread.Sleep(updateTime); }
					catch (System.Threading.ThreadInterruptedException) { }
				}
			}
		}

		/// <summary>
		/// Find the item associated with the given OPC item handle.
		/// </summary>
		/// <param name="itemHandle">OPC item handle.</param>
		/// <param name="returnItem">Item object used to return found item..</param>
		/// <returns>True if item is found, false otherwise.</returns>
		protected virtual bool FindItem(System.IntPtr itemHandle, out Item returnItem)
		{
			// A linear search over exposed items only. Configured items that have not been
			// presented are never found.
			foreach (Item item in m_exposedItems)
			{
				if (item.IsHandle(itemHandle))
				{
					returnItem = item;
					return true;
				}
			}
			returnItem = null;
			return false;
		}

		/// <summary>
		/// Update the subscription status of a tag.
		/// </summary>
		/// <param name="t">Tag to update.</param>
		/// <param name="rate">Requested polling rate.</param>
		protected virtual void UpdateSubscription(Tag t, int rate)
		{
			// New logging request?
			if (!t.Log && !t.OPCRequest)
			{
				// Remove tag from subscription if currently subscribed.
				if (t.UpdateRate > 0)
				{
					// A tag neither logged nor requested by a client is polled by no thread.
					this.UnsubscribeTag(t);
				}
				// Ensure current update rate is 0.
				t.UpdateRate = 0;
			}
			// New OPC request?
			else if(t.OPCRequest)
			{
				// Overriden at a faster rate?
				if (rate < t.UpdateRate)
				{
					this.UnsubscribeTag(t);
				}
				// Not currently subscribed?
				if (t.UpdateRate <= 0)
				{
					// A slower requested rate leaves an existing subscription unchanged.
					t.UpdateRate = rate;
					this.SubscribeTag(t);
				}
			}
			// OPC removal request and/or logging request.
			else
			{
				// Remove tag from subscription if currently subscribed.
				if (t.UpdateRate > 0)
				{
					// With logging only, the tag is always moved to the given rate, even one
					// slower than its current rate.
					this.UnsubscribeTag(t);
				}
				// Resubscribe tag at new update rate.
				t.UpdateRate = rate;
				this.SubscribeTag(t);
			}
		}
		/// <summary>
		/// Unsubscribe a tag from scheduled update thread.
		/// </summary>
		/// <param name="t">Tag to unsubscribe.</param>
		protected virtual void UnsubscribeTag(Tag t)
		{
			// When no thread exists for the tag's rate, nothing is queued and UpdateRate is left
			// as it was.
			UpdateThread ut;
			lock (m_updateThreads)
			if(m_updateThreads.TryGetValue(t.UpdateRate, out ut))
			{
				// UpdateRate is zeroed at once, while the thread drops the tag only at the start
				// of its next loop.
				t.UpdateRate = 0; // Tag is effectively unsubscribed.

				lock (ut)
				{
					// Schedule tag for removal from thread.
					List<Tag> tagList;
					Dictionary<Node, List<Tag>> radioRemoves = ut.removeTags;

					// Removals are grouped by parent node, matching the shape of subscribedTags.
					if (radioRemoves.TryGetValue(t.ParentNode, out tagList))
					{
						tagList.Add(t);
					}
					else
					{
						tagList = new List<Tag>();
						tagList.Add(t);
						radioRemoves.Add(t.ParentNode, tagList);
					}
				}
			}
		}
		/// <summary>
		/// Subscribe a tag to a background polling thread.
		/// </summary>
		/// <param name="t">Tag to subscribe.</param>
		protected virtual void SubscribeTag(Tag t)
		{
			// The caller must set t.UpdateRate first, because it is the key that picks the thread.
			UpdateThread ut;
			List<Tag> tagList;
			lock (m_updateThreads)
			if (m_updateThreads.TryGetValue(t.UpdateRate, out ut))
			{
				// An existing thread takes the tag from its add queue at the start of its next
				// loop.
				lock (ut)
				{
					// Schedule tag for addition to existing thread.
					Dictionary<Node, List<Tag>> radioTags = ut.addTags;

					if (radioTags.TryGetValue(t.ParentNode, out tagList))
					{
						tagList.Add(t);
					}
					else
					{
						// Add fresh radio list to tag collection.
						tagList = new List<Tag>();
						tagList.Add(t);
						radioTags.Add(t.ParentNode, tagList);
					}
				}
			}
			// Need to create a new update thread for this polling rate.
			else
			{
				// Create a new update thread and place it in the root tag collection.
				UpdateThread newUpdate = new UpdateThread();
				// The first tag goes straight into subscribedTags. A thread that starts with no
				// subscribed tags removes itself and exits on its first loop.
				newUpdate.thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.UpdateFunction));
				newUpdate.subscribedTags = new Dictionary<Node, List<Tag>>();

				// We will need to add this tag to the new list of subscribed tags.
				List<Tag> subscribedTags = new List<Tag>();
				subscribedTags.Add(t);
				newUpdate.subscribedTags.Add(t.ParentNode, subscribedTags);

				// Other tags will be inserted in lazy fashion (scheduled addition/removal).
				newUpdate.addTags = new Dictionary<Node, List<Tag>>();
				newUpdate.removeTags = new Dictionary<Node, List<Tag>>();

				// Insert update object into map for update thread access by update rate.
				m_updateThreads.Add(t.UpdateRate, newUpdate);

				// Newly created.
				newUpdate.thread.Priority = System.Threading.ThreadPriority.BelowNormal;
				// Threads are foreground by default, so the process keeps running while any
				// polling thread is alive.
				newUpdate.thread.Name = "OPC polling thread; rate = " + t.UpdateRate;
				// The rate is passed as the start argument, and UpdateFunction reads it back as an
				// int.
				newUpdate.thread.Start(t.UpdateRate);
			}
		}

		/// <summary>
		/// Search by name for an initialized channel.
		/// </summary>
		/// <param name="name">Channel name to search for.</param>
		/// <returns>Null if channel was not found.</returns>
		protected virtual Channel FindChannel(string name)
		{
			// Search by name for the channel in the channel collection.
			foreach (Channel channel in m_channels)
			{
				// Returns the first channel whose name matches exactly, comparing
				// case-sensitively.
				if (channel.Name == name)
				{
					return channel;
				}
			}
			return null;
		}
		/// <summary>
		/// Search by name for an initialized channel.
		/// </summary>
		/// <param name="name">Channel name to search for.</param>
		/// <returns>-1 if channel is not found.</returns>
		protected virtual int FindChannelIndex(string name)
		{
			// The index counts positions in m_channels and is -1 when no name matches.
			List<Channel>.Enumerator iter = m_channels.GetEnumerator();
			for (int i = 0; iter.MoveNext(); ++i)
			{
				if(iter.Current.Name == name)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Create a full path for given partial file path based on application's executable location.
		/// </summary>
		/// <param name="partialPath">partial path augmented by current executable path.</param>
		/// <returns>The full path to the file.</returns>
		public static string CreatePath(string partialPath)
		{
			// Takes the directory of this assembly and appends the partial path with a backslash.
			// An assembly at "C:\srv\Server.dll" and "Server.dat" give "C:\srv\Server.dat".
			string path = typeof(CommonOPCServer).Assembly.Location;
			int endIndex = path.LastIndexOf(Path.DirectorySeparatorChar);
			path = path.Remove(endIndex); // Cut off file name component.
			path = path + '\\' + partialPath;

			return path;
		}
		
		/// <summary>
		/// For printing category text.
		/// </summary>
		public static string PrintCategory(EventLogCategory category)
		{
			// Gives display text for a category, with "Unknown" for any other value.
			switch(category)
			{
				case EventLogCategory.GENERAL: return "General";
				case EventLogCategory.CONFIGURATION: return "Configuration";
				case EventLogCategory.COMMUNICATION: return "Communication";
				case EventLogCategory.OPC: return "OPC";
				default: return "Unknown";
			}
		}
		#endregion

		#region Constant and Member Variables

		// Registry path to OPC settings.
		public const string REGISTRY_PATH = "HKEY_LOCAL_MACHINE\\SOFTWARE\\BelveVik\\OPC\\";
		// Windows event log name and source.
		public const string LOG_NAME = "OPC_BelveVik";
		public const string SOURCE = "RalreTo_OPC_Source";

		// File holding the encrypted server password.
		protected const string DATA_FILE = "Server.dat";

		// Dictionary of all update threads mapped by update rate.
		protected Dictionary<int, UpdateThread> m_updateThreads = new Dictionary<int, UpdateThread>();

		// What items is the OPC server exposing.
		protected List<Item> m_exposedItems = new List<Item>();

		// The channels currently configured on this OPC server.
		protected List<Channel> m_channels = new List<Channel>();

		// Native OPC interface object.
		protected OPCToolKitWrapper.OPCWrapper m_OPCInterface;

		// Instance of the Configuration Library to save and load server configuration files.
		protected ConfigurationIO.ConfigIO m_configTool;

		// Boolean flag governing update threads operation.
		protected bool m_pauseThreads = false;
		
		// OPCToolkit callbacks used to support async read/write operations and process disconnect notifications.
		protected OPCToolKitWrapper.WriteNotifyProcess m_writeNotifyDelegate;
		protected OPCToolKitWrapper.DisconnectProcess m_requestDisconnectDelegate;
		protected OPCToolKitWrapper.RateChangeProcess m_rateChangeDelegate;
		protected OPCToolKitWrapper.ItemRemovedProcess m_itemRemovedDelegate;

		// Current operational status of our server.
		protected ServerState m_state = ServerState.STOPPED;

		public delegate void NotifyFunction();
		/// <summary>
		/// Indexed by the numeric ServerState in NotifyState.
		/// </summary>
		protected NotifyFunction[] m_notifyStates;

		// Boolean value indicating that the system is in the process of closing the server but has to wait for outstanding clients to disconnect.
		protected bool m_closing = false;

		// Server accessor password.
		protected System.Security.SecureString m_password = null;

		// Current server configuration settings.
		protected ConfigurationIO.OPCServerSettings m_settings;
		/// <summary>
		/// CreateChannel writes each channel's Status and each radio's node and tag status back
		/// into these objects.
		/// </summary>
		protected List<ConfigurationIO.ChannelConfig> m_channelConfiguration;

		// List of channel interfaces that server should instantiate and any potential loading faults.
		protected System.Collections.Generic.Dictionary<string, string> m_availableChannels;

		// Channel log file.
		protected System.IO.StreamWriter m_logStream;

		// Path to tool files.
		protected string m_channelPath;
		protected string m_configPath;
		protected string m_exePath;

		// Idle closing timeout.
		protected System.Timers.Timer m_closingTimeout = new System.Timers.Timer();
		/// <summary>
		/// The interval of m_closingTimeout is set from this value in the constructor.
		/// </summary>
		protected readonly TimeSpan m_closeDelay = TimeSpan.FromMinutes(2);

		// For native event message callback.
        private static OPCToolKitWrapper.EventMsgProcess eventMsgHandler = new OPCToolKitWrapper.EventMsgProcess(CommonOPCServer.HandleEventMessage);
        /// <summary>
        /// Stays null until InitOPCEventMessageHandling opens it, which happens only in DEBUG
        /// builds.
        /// </summary>
        private static System.IO.StreamWriter eventLogFile = null;
		#endregion
	}
}
