/*
 * Loads a scene into a list of actors, each a class name with a string-to-string property
 * dictionary. The XML reader turns every element except the root into an actor. The binary reader
 * reads a status int, an actor count, and for each actor its class name, a property count and the
 * key/value pairs.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Veldetor.Engine
{
	public class SceneContent
	{
		public struct TSceneActor
		{
			public string ActorClassName;
			public Dictionary<string, string> ActorProperties;

			public TSceneActor(string ClassName)
			{
				ActorClassName = ClassName;
				ActorProperties = new Dictionary<string, string>();
			}
		};

		public List<TSceneActor> Actors = new List<TSceneActor>();

		/// <summary>
		/// Every start element except the VeldetorScene root becomes one actor, named after the
		/// element, with its attributes as properties. Earlier actors are cleared first.
		/// </summary>
		public bool ReadSceneFromXml(string filename)
		{
			Actors.Clear();
			XmlReader reader = XmlReader.Create(filename);
            while (reader.Read())
            {
                if (reader.IsStartElement())
				{
					if (string.Compare(reader.Name, "VeldetorScene", StringComparison.OrdinalIgnoreCase) != 0)
					{
						TSceneActor actor = new TSceneActor(reader.Name);
						ReadAttributes(reader, ref actor);
						Actors.Add(actor);
					}
				}
			}
			reader.Close();
			return true;
		}

		public bool ReadSceneFromBinary(ContentReader input)
		{
            Actors.Clear();
            int result = input.ReadInt32();
            // A non-zero leading int makes the method return false, with Actors left empty.
            if (result != 0) return false;
            int numActors = input.ReadInt32();
            for (int i = 0; i < numActors; i++)
            {
                string actorClass = input.ReadString();
                int numProperties = input.ReadInt32();
                TSceneActor actor = new TSceneActor(actorClass);
                for (int j = 0; j < numProperties; j++)
                {
                    string key = input.ReadString();
                    string value = input.ReadString();
                    // Assigning through the indexer means a repeated key keeps its last value.
                    actor.ActorProperties[key] = value;
                }
                Actors.Add(actor);
            }
            return true;
		}

		private void ReadAttributes(XmlReader reader, ref TSceneActor actor)
		{
			while (reader.MoveToNextAttribute())
			{
				string Key = reader.Name;
				string Value = reader.Value;

				// The Properties attribute holds name=value lines separated by newlines. It is
				// rebuilt without its ActorClass and ExportAsClass lines; for example,
				// "Mass=5\r\nActorClass=Box\r\nTag=A" becomes "Mass=5\nTag=A".
				if (string.Compare(Key, "Properties", StringComparison.OrdinalIgnoreCase) == 0)
				{
					// Turning CRLF into LF first keeps stray carriage returns off the ends of the
					// split lines.
					string newValue = Value.Replace("\r\n", "\n");
					Value = "";
					string[] tok = newValue.Split('\n');
					for (int i = 0; i < tok.Length; i++)
					{
						// Empty lines, such as the one left after a trailing newline, are skipped.
						if (tok[i].Length > 0)
						{
							int pos = tok[i].IndexOf('=');
							string propName = tok[i].Substring(0, pos);
							bool notMeta = (string.Compare(propName, "ActorClass", StringComparison.OrdinalIgnoreCase) != 0);
							notMeta = notMeta && (string.Compare(propName, "ExportAsClass", StringComparison.OrdinalIgnoreCase) != 0);
							if (notMeta)
							{
								if (Value.Length > 0)
									Value = Value + "\n" + tok[i];
								else
									Value = tok[i];
							}
						}
					}
				}

				actor.ActorProperties[Key] = Value;
			}
		}
	}

}
