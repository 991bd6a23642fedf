// Stand-in for the outside transport interface the test program hands to every driver; it can't be
// had here. Only the members the drivers call are declared.
using System.Collections.Generic;

namespace Agilent.Etms.Drivers.Interfaces
{
	public interface IDirectIO
	{
		void WriteDevice(string command);

		void WriteBytes(byte[] data);

		void ReadDevice(ref string readBuf);

		/// <summary>
		/// Sends the query and fills the list from the comma-separated answer.
		/// </summary>
		void ReadDevice(string command, ref List<string> readList);

		byte[] ReadBytes(int length);

		double TimeOutmSec { get; set; }
	}
}
