// Stand-in for the instrument at the other end of the transport: a test or the example tells it
// what the instrument answers, and it keeps every command it was sent. It models no instrument.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Agilent.Etms.Drivers.Interfaces;

namespace Stubs
{
	public class SimulatedInstrument : IDirectIO
	{
		private readonly Dictionary<string, Queue<string>> mAnswers = new Dictionary<string, Queue<string>>();
		private byte[] mPending = new byte[0];
		private int mPendingIndex;

		/// <summary>
		/// Every command written, in order.
		/// </summary>
		public List<string> Sent = new List<string>();

		public double TimeOutmSec { get; set; }

		/// <summary>
		/// What the instrument answers to that query: several answers are given out in turn, the
		/// last one repeating, and none leaves the query unanswered.
		/// </summary>
		public void Answer(string query, params string[] answers)
		{
			mAnswers[Normalize(query)] = new Queue<string>(answers);
		}

		public void WriteDevice(string command)
		{
			Sent.Add(command);
			string header = Header(command);
			if (!header.EndsWith("?")) return;

			string key = mAnswers.ContainsKey(Normalize(command)) ? Normalize(command) : header;
			Queue<string> answers;
			string answer = null;
			if (mAnswers.TryGetValue(key, out answers))
			{
				if (answers.Count > 0) answer = answers.Count > 1 ? answers.Dequeue() : answers.Peek();
			}
			else if (header == "*opc?")
			{
				answer = "1";
			}
			else
			{
				// Unset, a query reads back the argument of the last command with its header.
				string last = Sent.LastOrDefault(sent => Header(sent) == header.TrimEnd('?'));
				if (last != null) answer = Argument(last);
			}
			mPending = answer == null ? new byte[0] : Encoding.ASCII.GetBytes(answer + "\n");
			mPendingIndex = 0;
		}

		public void WriteBytes(byte[] data)
		{
			Sent.Add(Encoding.ASCII.GetString(data));
		}

		public void ReadDevice(ref string readBuf)
		{
			readBuf = Encoding.ASCII.GetString(ReadBytes(mPending.Length - mPendingIndex)).TrimEnd('\n');
		}

		public void ReadDevice(string command, ref List<string> readList)
		{
			WriteDevice(command);
			string answer = "";
			ReadDevice(ref answer);
			readList.Clear();
			readList.AddRange(answer.Split(',').Select(field => field.Trim(' ', '"', '\'')));
		}

		public byte[] ReadBytes(int length)
		{
			if (mPendingIndex == mPending.Length || length > mPending.Length - mPendingIndex)
				throw new TimeoutException("The instrument did not answer.");
			byte[] bytes = new byte[length];
			Array.Copy(mPending, mPendingIndex, bytes, 0, length);
			mPendingIndex += length;
			return bytes;
		}

		private static string Normalize(string text)
		{
			return text.Trim().TrimStart(':').ToLowerInvariant();
		}

		private static string Header(string command)
		{
			return Normalize(command).Split(' ')[0];
		}

		private static string Argument(string command)
		{
			string text = command.Trim();
			int space = text.IndexOf(' ');
			return space < 0 ? "" : text.Substring(space + 1).Trim();
		}
	}
}
