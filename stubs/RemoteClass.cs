// Stand-in for the project manager's message server (ElveRo.PG5.Remotable.RemoteClass), which
// can't be had: an in-process server. Each editor has its own RemoteClass, made for its
// IMessageHandler; a message goes to every other editor of the process, and answers come back
// as copies, as they would across processes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using ElveRo.PG5.SymbolDB;

namespace ElveRo.PG5.Remotable
{
	public class RemoteClass
	{
		private static readonly List<IMessageHandler> s_Handlers = new List<IMessageHandler>();
		private readonly IMessageHandler m_Owner;

		/// <summary> Connects an editor to the server. </summary>
		public RemoteClass(IMessageHandler p_Owner)
		{
			m_Owner = p_Owner;
			lock (s_Handlers)
				s_Handlers.Add(p_Owner);
		}

		private List<IMessageHandler> Others()
		{
			lock (s_Handlers)
				return s_Handlers.FindAll(h => h != m_Owner);
		}

		/// <summary>
		/// Sends a message to the other editors and collects their answers that are not null.
		/// </summary>
		public object Send(string message)
		{
			ArrayList answers = new ArrayList();
			foreach (IMessageHandler handler in Others())
			{
				object answer = handler.SendMessageHandler(message);
				if (answer != null)
					answers.Add(Copy(answer));
			}
			return answers;
		}

		public void SendVoid(string message)
		{
			foreach (IMessageHandler handler in Others())
				handler.SendMessageHandler(message);
		}

		/// <summary> Announces a database held in the memory-mapped file memoryMappedFileName. </summary>
		public void Update(string file, string memoryMappedFileName)
		{
			foreach (IMessageHandler handler in Others())
				handler.UpdateMessageHandler(file, memoryMappedFileName);
		}

		/// <summary>
		/// Raised when an editor asks for the global table of a project; the host opens it in an
		/// editor connected to the server.
		/// </summary>
		public static event Action<string> GlobalTableRequested;

		/// <summary> Asks the host to open the global table of a project. </summary>
		public void OpenGlobalTable(string project)
		{
			if (GlobalTableRequested != null)
				GlobalTableRequested(project);
		}

		private static object Copy(object value)
		{
			if (!value.GetType().IsSerializable)
				return value;
			BinaryFormatter formatter = new BinaryFormatter();
			using (MemoryStream stream = new MemoryStream())
			{
				formatter.Serialize(stream, value);
				stream.Position = 0;
				return formatter.Deserialize(stream);
			}
		}
	}
}
