/*
 * Saves and loads a camera-manager setup as XML: a details-view flag, one camera element per
 * camera, and the leaf paths of a group tree. SaveConfiguration writes cameras through WriteCamera
 * and the tree through WriteGroups. LoadConfiguration reads the same element and attribute names
 * back into local and global camera lists. It then rebuilds the tree by calling CreateGroups once
 * for each saved leaf path. Admin passwords are stored only as hex text made by EncryptCredentials
 * and read back through DecryptCredentials.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using ObleNex.IQPhoenix.Controls;
using Encryption;
using System.Text.RegularExpressions;

namespace ObleNex.IQPhoenix.Utils
{
	public class IQmanagerConfiguration
	{
		public static void SaveConfiguration(string fileFullPath, IEnumerable<KeyValuePair<string, Camera>> cameras, CameraTreeNodeGroup groupRoot, bool isDetailView)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;

			// Elements are written as root IQmanager, then IsDetailsView, Cameras and Groups;
			// LoadConfiguration matches elements by name wherever they appear, so it does not
			// depend on this order.
			using (XmlWriter writer = XmlWriter.Create(fileFullPath, settings))
			{
				writer.WriteStartElement("IQmanager");

				// Lower-cased so the file holds "true" or "false"; Boolean.Parse on load accepts
				// either case.
				writer.WriteElementString("IsDetailsView", isDetailView.ToString().ToLower());

				//	CAMERA LIST
				writer.WriteStartElement("Cameras");
				foreach (KeyValuePair<string, Camera> cam in cameras)
				{
					Camera camera = cam.Value;
					WriteCamera(writer, camera);
				}
				writer.WriteEndElement();		// Cameras


				//	GROUPS
				writer.WriteStartElement("Groups");

				// write group structure
				WriteGroups(writer, groupRoot);

				writer.WriteEndElement();		// Groups

				writer.WriteEndElement();		// IQmanager

				writer.Flush();
			}
		}

		/// <summary>
		/// Removes control characters and other non-UTF-8 characters from a Unicode string.
		/// </summary>
		/// <param name="s">A Unicode string.</param>
		/// <returns>A Unicode string with all non-XML characters removed.</returns>
		public static string StripNonValidXMLCharacters(string s)
		{
			StringBuilder ret;
			try
			{
				if (String.IsNullOrEmpty(s)) return String.Empty;

				// string builder for storing results
				ret = new StringBuilder(s.Length);

				// check each character
				foreach (char ch in s.ToCharArray())
				{
					if ((ch == 0x9) || (ch == 0xA) || (ch == 0xD) ||
						((ch >= 0x20) && (ch <= 0xD7FF)) ||
						((ch >= 0xE000) && (ch <= 0xFFFD)))
					{
						ret.Append(ch);
					}
				}
			}
			catch (Exception)
			{
				return "";
			}

			return ret.ToString();

		}

		private static void TryWriteAttributeString(XmlWriter writer, string name, string content)
		{
			// Every text attribute goes through the filter so that control characters in camera
			// data cannot make the writer emit an invalid document.
			writer.WriteAttributeString(name, StripNonValidXMLCharacters(content));
		}

		private static void WriteCamera(XmlWriter writer, Camera camera)
		{
			writer.WriteStartElement("camera");

			TryWriteAttributeString(writer, "name", camera.Info.name);
			TryWriteAttributeString(writer, "company", camera.Info.company);
			TryWriteAttributeString(writer, "product", camera.Info.product);
			TryWriteAttributeString(writer, "firmwareVersion", camera.Info.firmwareVersion);

			writer.WriteStartAttribute("macAddr");
			// Writes exactly six bytes as twelve hex digits; the load side reads back into a new
			// six-byte array with ReadContentAsBinHex.
			writer.WriteBinHex(camera.Info.macAddr, 0, 6);
			writer.WriteEndAttribute();

			writer.WriteStartAttribute("ipAddr");
			// Numeric address fields are written as plain decimal text and parsed on load with
			// ReadContentAsLong, then cast to uint.
			writer.WriteValue(camera.Info.ipAddr);
			writer.WriteEndAttribute();

			writer.WriteAttributeString("port", camera.Info.httpPort.ToString());

			writer.WriteStartAttribute("subnet");
			writer.WriteValue(camera.Info.subnet);
			writer.WriteEndAttribute();

			writer.WriteStartAttribute("gateway");
			writer.WriteValue(camera.Info.gateway);
			writer.WriteEndAttribute();

			writer.WriteStartAttribute("platform");
			writer.WriteValue(camera.Info.platform);
			writer.WriteEndAttribute();

			writer.WriteStartAttribute("bootFlags");
			writer.WriteValue(camera.Info.bootFlags);
			writer.WriteEndAttribute();

			TryWriteAttributeString(writer, "isLocal", camera.IsLocal.ToString().ToLower());
			TryWriteAttributeString(writer, "isGsauce", camera.IsGsauce.ToString().ToLower());
			TryWriteAttributeString(writer, "isMissing", camera.IsMissing.ToString().ToLower());

			// The adminPassword attribute is written only when a password is set, so a loaded
			// camera without it keeps whatever Camera's constructor gives.
			if (camera.AdminPassword != null)
			{
				string EncryptedCredentials = EncryptCredentials(camera);
				TryWriteAttributeString(writer, "adminPassword", EncryptedCredentials);
			}

			string groupPath = camera.GroupPathStr;
			if (!String.IsNullOrEmpty(groupPath))
			{
				// On load this value is split on commas and each piece is trimmed, so it is taken
				// as a comma-separated list of group paths.
				TryWriteAttributeString(writer, "groups", groupPath);
			}

			writer.WriteEndElement();		// camera
		}


		/// <summary>
		/// Recurses depth-first and writes only leaf nodes' FullPath values; every ancestor is
		/// implied by its leaves' paths. A root with no children writes its own path, so a non-null
		/// root always yields at least one group element.
		/// </summary>
		private static void WriteGroups(XmlWriter writer, TreeNode groupNode)
		{
			if (groupNode.Nodes.Count == 0)
			{
				writer.WriteElementString("group", groupNode.FullPath);
			}
			else
			{
				foreach (TreeNode node in groupNode.Nodes)
				{
					WriteGroups(writer, node);
				}
			}
		}

		public static bool LoadConfiguration(
			string ConfigurationFilename,
			out List<Camera> localCameras,
			out List<Camera> globalCameras,
			out bool isDetailsView,
			out CameraTreeNodeGroup grpNodeRoot)
		{
			// The out values are set before the try block, so callers get empty lists, details
			// view true and a null root even when the file cannot be read. Cameras parsed before a
			// failure stay in the lists.
			bool loadOk = false;
			XmlReaderSettings settings = new XmlReaderSettings();

			localCameras = new List<Camera>();
			globalCameras = new List<Camera>();
			isDetailsView = true;

			grpNodeRoot = null;
			List<string> groupPaths = new List<string>();

			try
			{
				using (XmlReader reader = XmlReader.Create(ConfigurationFilename, settings))
				{
					while (reader.Read())
					{
						switch (reader.NodeType)
						{
							case XmlNodeType.Element:
								if (string.Compare(reader.Name, "IsDetailsView", true) == 0)
								{
									// ReadString returns the element's text, which Boolean.Parse
									// turns into the flag; text other than true or false throws
									// and makes the whole load return false.
									isDetailsView = Boolean.Parse(reader.ReadString());
								}
								else if (string.Compare(reader.Name, "camera", true) == 0)
								{
									Camera camera = new Camera();

									camera.FromConfig = true;

									// Walks attributes by count with MoveToNextAttribute; unknown
									// names fall through the switch and are ignored.
									for (int i = 0; i < reader.AttributeCount; i++)
									{
										reader.MoveToNextAttribute();
										switch (reader.Name)
										{
											case "name":
												camera.Info.name = reader.Value;
												break;
											case "company":
												camera.Info.company = reader.Value;
												break;
											case "product":
												camera.Info.product = reader.Value;
												break;
											case "firmwareVersion":
												camera.Info.firmwareVersion = reader.Value;
												break;
											case "macAddr":
												camera.Info.macAddr = new byte[6];
												reader.ReadContentAsBinHex(camera.Info.macAddr, 0, 6);
												break;
											case "ipAddr":
												// A value above uint range passes ReadContentAsLong
												// and is then truncated by the unchecked cast.
												camera.Info.ipAddr = (uint)reader.ReadContentAsLong();
												break;
											case "port":
												camera.Info.httpPort = reader.ReadContentAsInt();
												break;
											case "subnet":
												camera.Info.subnet = (uint)reader.ReadContentAsLong();
												break;
											case "gateway":
												camera.Info.gateway = (uint)reader.ReadContentAsLong();
												break;
											case "platform":
												camera.Info.platform = (uint)reader.ReadContentAsInt();
												break;
											case "bootFlags":
												camera.Info.bootFlags = (byte)reader.ReadContentAsInt();
												break;
											case "adminPassword":
												camera.AdminPassword = DecryptCredentials(reader.Value);
												break;
											case "isLocal":
												camera.IsLocal = Boolean.Parse(reader.Value);
												break;
											case "isMissing":
												camera.IsMissing = Boolean.Parse(reader.Value);
												break;
											case "groups":
												string groups = reader.Value;
												// Empty entries are dropped, so "A\B,,A\C" yields
												// two paths.
												string[] groupArray = groups.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
												foreach (string grp in groupArray)
												{
													camera.GroupPaths.Add(grp.Trim());
												}
												break;
										}
									}
									// IsLocal decides the output list; a camera without an isLocal
									// attribute keeps the Camera default.
									if (camera.IsLocal)
									{
										localCameras.Add(camera);
									}
									else
									{
										globalCameras.Add(camera);
									}
								}
								else if (string.Compare(reader.Name, "group", true) == 0)
								{
									string path = reader.ReadString();
									groupPaths.Add(path);
								}
								break;
						}
					}
				}

				// Create Groups
				{
					if (groupPaths.Count > 0)
					{
						string path = groupPaths[0];
						// The tree's root name is the first segment of the first saved path; the
						// other paths are expected to share it, since CreateGroups only adds a
						// path whose prefix matches the root's FullPath.
						string grptRootName = path.Split("\\".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)[0];

						grpNodeRoot = new CameraTreeNodeGroup(grptRootName, (int)CameraTreeView.NodeIcon.IconFolderGroup);
						foreach (string grpPath in groupPaths)
						{
							CreateGroups(grpPath, grpNodeRoot);
						}
					}

					// Reached only when reading and tree building both complete; any exception
					// skips it and the method returns false.
					loadOk = true;
				}
			}
			catch (Exception)
			{
			}
			return loadOk;
		}

		/// <summary>
		/// Builds the cumulative prefixes of groupPath, for example "R\A\B" gives "R", "R\A",
		/// "R\A\B". If grpNode's FullPath matches one of them, the next deeper prefix is found
		/// among its children case-insensitively or created, and the call recurses on it until the
		/// last prefix is reached. A path not under grpNode adds nothing.
		/// </summary>
		public static void CreateGroups(string groupPath, CameraTreeNode grpNode)
		{
			CaseInsensitiveList groupPathHeirarchy = new CaseInsensitiveList();
			string[] groupNames = groupPath.Split("\\".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			groupPathHeirarchy.Add(groupNames[0]);
			for (int i = 1; i < groupNames.Length; i++)
			{
				string path = groupPathHeirarchy[i - 1] + "\\" + groupNames[i];
				groupPathHeirarchy.Add(path);
			}

			string parentPath = grpNode.FullPath;

			if (groupPathHeirarchy.Contains(parentPath))
			{
				int indx = groupPathHeirarchy.IndexOf(parentPath);
				if (indx < groupPathHeirarchy.Count - 1)
				{
					string path = groupPathHeirarchy[indx + 1];

					CameraTreeNodeGroup foundTreeNodeGroup = null;
					foreach (CameraTreeNodeGroup nd in grpNode.Nodes)
					{
						if (string.Compare(nd.FullPath, path, true) == 0)
						{
							foundTreeNodeGroup = nd;
							break;
						}
					}

					if (foundTreeNodeGroup == null)
					{
						// The new node's text is the segment at the same index as its prefix, e.g.
						// index 1 in "R\A\B" is "A".
						foundTreeNodeGroup = new CameraTreeNodeGroup(groupNames[groupPathHeirarchy.IndexOf(path)], (int)CameraTreeView.NodeIcon.IconFolderGroup);
						// this eliminates null text error
						foundTreeNodeGroup.Name = foundTreeNodeGroup.Text;
						grpNode.Nodes.Add(foundTreeNodeGroup);
					}

					CreateGroups(groupPath, foundTreeNodeGroup);
				}
			}
		}

		public static string EncryptCredentials(Camera camera)
		{
			// The plain text joins the MAC string, the literal "root" and the password with colons
			// before encrypting with the system default encoding.
			string CredentialsPlainText = camera.MacAddr + ":root:" + camera.AdminPassword;
			byte[] CredentialsEncrypted = EncryptionUtils.Encrypt(System.Text.Encoding.Default.GetBytes(CredentialsPlainText));
			// BitConverter gives "1F-A0"; removing dashes leaves "1FA0", two upper-case hex digits
			// per byte, which DecryptCredentials parses in pairs.
			string EncryptedCredentials = Regex.Replace(BitConverter.ToString(CredentialsEncrypted), "-", "");
			return EncryptedCredentials;
		}

		public static string DecryptCredentials(string EncryptedCredentials)
		{
			string DecryptedCredentials = "";
			// Integer division ignores a trailing odd character.
			byte[] bytes = new byte[EncryptedCredentials.Length / 2];
			for (int i = 0; i < EncryptedCredentials.Length / 2; i++)
			{
				bytes[i] = byte.Parse(EncryptedCredentials.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
			}
			byte[] CredentialsDecrypted = EncryptionUtils.Decrypt(bytes);
			string CredentialsStr = "";
			foreach (Byte b in CredentialsDecrypted)
			{
				// Each decrypted byte becomes one char directly, so bytes above 0x7F map to
				// U+0080–U+00FF rather than being decoded.
				CredentialsStr += (char)b;
			}
			string[] sArray = CredentialsStr.Split(":".ToCharArray());
			// Only a colon split into exactly eight pieces yields a password, namely the eighth;
			// any other count returns an empty string.
			if (sArray.Length > 6)
			{
				DecryptedCredentials = "";
				if (sArray.Length == 8)
				{
					DecryptedCredentials = sArray[7];
				}
			}
			return DecryptedCredentials;
		}
	}
}
