using System;
using com.telbeno.common.log;
using com.telbeno.cabinet;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Linq;

namespace com.telbeno.hardware.storage
{
	/// <summary>
	/// Maps offsets directly onto battery-backed SRAM; this layer adds no encryption or checksum.
	/// </summary>
	public class AdvantechStorageProvider : IStorageProvider
	{
		[DllImport("libdpci.dll")]
		public static extern Int32 dpci_sram_write(Int32 offset,IntPtr buffer,Int32 datalen);

		/**
		 * Call sram_size() first to figure out the size of SRAM
		 * Read
		 *   args:
		 *    offset - offset of sram read
		 *    buffer - buffer to read data into.  Ensure buffer is long enough for 
		 *             the requested length
		 *    datalen - number of bytes to read
		 */
		[DllImport("libdpci.dll")]
		public static extern Int32 dpci_sram_read(Int32 offset,IntPtr buffer,Int32 datalen);

		// Return SRAM size in bytes.  This call is the way to get the sram size
		[DllImport("libdpci.dll")]
		private static extern Int32 dpci_sram_size();

		/// <summary>
		/// isClean compares only the first 32 bytes against this zeroed buffer, so the store reads
		/// as clean right after clear().
		/// </summary>
		private byte[] emptyHash = new byte[32];

		public AdvantechStorageProvider()
		{
			
		}



		#region IStorageProvider implementation
		public void initialize (
			ByteSecureStorage.ByteStorageConfig config
		)
		{
			//none needed
		}

		public void clear ()
		{
			int sramSize = dpci_sram_size();
			// The native size call returns -1 on failure.
			if(sramSize == -1)
			{
				throw new StorageProviderException("SRAM Size could not be determined");
			}
			// A new array is zero-filled, so the whole SRAM is cleared in one write.
			byte[] emptyBuffer = new byte[sramSize];
			write(0, emptyBuffer);
		}

		public bool isClean ()
		{
			return read(0,32).SequenceEqual(emptyHash);
		}

		public byte[] read (int offset, int length)
		{
			try 
			{
				//read from hardware
				IntPtr unmanagedPointer = Marshal.AllocHGlobal(length);
				try
				{
					// The native call returns -1 on failure; that error and any other exception
					// are rethrown as StorageProviderException carrying the stack trace in the
					// message.
					if(dpci_sram_read(offset,unmanagedPointer, length) == -1)
					{
						throw new Exception("FAILED TO READ");
					}

					byte[] data = new byte[length];
					Marshal.Copy(unmanagedPointer, data, 0, length);

					return data;
				}
				finally
				{
					Marshal.FreeHGlobal(unmanagedPointer);
				}


			}
			catch(Exception e)
			{
				throw new StorageProviderException(e.Message + " - " + e.StackTrace);
			}
		}

		public byte[] read (int offset, int length, byte[] buffer)
		{
			try 
			{
				//ensure buffer size
				byte[] data = buffer;
				// The caller's buffer is reused when large enough, with bytes past length left as
				// they were; otherwise a new array is returned, so callers must use the return
				// value.
				if(data == null || data.Length < length)
				{
					data = new byte[length];
				}

				//read from hardware
				unsafe
				{
					// Pinning lets the native call fill the managed array directly, with no copy.
					fixed(byte *p = data)
					{
						IntPtr unmanagedPointer = (IntPtr)p;
						if(dpci_sram_read(offset,unmanagedPointer, length) == -1)
						{
							throw new Exception("FAILED TO READ");
						}
					
					}
				}

				return data;

			}
			catch(Exception e)
			{
				throw new StorageProviderException(e.Message + " - " + e.StackTrace);
			}
		}

		public void write (int offset, byte[] data)
		{
			writeRange(offset, data, data.Length);
		}

		/// <summary>
		/// Writes the first count bytes of data, so count must not exceed data.Length.
		/// </summary>
		public void writeRange (int offset, byte[] data, int count)
		{
			try
			{
				int dataLength = count;
	
				IntPtr unmanagedPointer = Marshal.AllocHGlobal(dataLength);
				Marshal.Copy(data, 0, unmanagedPointer, dataLength);
		
				try
				{
					if(dpci_sram_write(offset,unmanagedPointer, dataLength) == -1)
					{
						throw new Exception("FAILED TO WRITE");
					}
				}
				finally
				{
					Marshal.FreeHGlobal(unmanagedPointer);
				}
			}
			catch(Exception e)
			{
				throw new StorageProviderException(e.Message + " - " + e.StackTrace);
			}
		}

		public void close ()
		{
		}
		#endregion
	}
}
