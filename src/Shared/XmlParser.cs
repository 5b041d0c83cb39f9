/*
 * Turns XML text from the PABX into app data and serializes the stored Ramal back to XML. The
 * outputs are a list of call strings, phonebook items, a provisioning key-value map, and Ramal and
 * category objects stored on PABXCommunicationManager. Each parser first removes NUL characters.
 * The programming, category and provisioning parsers drop one trailing character when the text
 * doesn't end with their closing tag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Tallelio.Shared
{
	public class XmlParser
	{
		public static List<string> ParseHistoryXML(string xmlString)
		{
			xmlString = xmlString.Replace("\0", string.Empty);
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(xmlString);
			List<string> result = new List<string>();

			//first the number of items
			string num_chamadas = doc.GetElementsByTagName("numerochamadas").Item(0).InnerText;
			// The count is read from <numerochamadas>, and that many <chamada> texts are taken by
			// index; a count larger than the number of elements makes Item return null and throws.
			for (int i = 0; i < int.Parse(num_chamadas); i++)
			{
				result.Add(doc.GetElementsByTagName("chamada").Item(i).InnerText);
			}
			return result;
		}

		//recebe os xmls de agendas normais e as agendas VIP (VAGD)
		//pode vir em 1 ou dois xmls
		public static List<AgendaItem> ParseAgendaXML(string xmlString)
		{
			List<AgendaItem> result = new List<AgendaItem>();

			xmlString = xmlString.Replace("\0", string.Empty);

			// Splitting on the closing tag yields one more piece than there are tags, so two
			// documents give three pieces, and more than two pieces means a second, VIP list
			// follows.
			string[] docs = xmlString.Split(new string[] { "</enviandoagendas>" }, StringSplitOptions.None);
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;

			if (docs.Length > 2)
				doc.LoadXml(docs[0] + "</enviandoagendas>");
			else
				doc.LoadXml(xmlString);

			foreach (XmlNode node in doc.GetElementsByTagName("enviandoagendas").Item(0).ChildNodes)
			{
				Console.WriteLine("Agenda: " + node.Name);
                //<agintXX>USERORAMAL#NAME</agintXX>

                string[] aResult = node.InnerText.Split('#');
				// Each child's text is USER#NAME, with piece 0 as the username and piece 1 as the
				// name; text without '#' throws. InternalRamal is true when the element name
				// contains "agint".
				AgendaItem item = new AgendaItem
				{
					NameRamal = aResult[1],
					UsernameRamal = aResult[0],
					InternalRamal = node.Name.Contains("agint")
				};
				result.Add(item);
			}

			if (docs.Length > 2)
			{
				// The split removed the closing tag, so it is added back before the second
				// document is parsed.
				string xml2 = docs[1] + "</enviandoagendas>";
                xml2 = xml2.Replace("\0", string.Empty);

				//corrigindo bug do XML duplicado
				xml2 = xml2.Substring(1);

				XmlDocument doc2 = new XmlDocument();
				doc2.XmlResolver = null;

                doc2.LoadXml(xml2);

				foreach (var node in doc2.GetElementsByTagName("enviandoagendas").Item(0).ChildNodes)
				{
					string[] aResult = ((XmlNode)node).InnerText.Split('#');
					// Items from the second document never set InternalRamal, so it keeps the
					// AgendaItem default.
					AgendaItem item = new AgendaItem
					{
						NameRamal = aResult[1],
						UsernameRamal = aResult[0]
					};
					result.Add(item);
				}
			}

			return result;
		}

		public static void ParseProgRamalXML(string xmlString)
		{
			xmlString = xmlString.Replace("\0", string.Empty);
			// '@' becomes '#' before deserializing, and only email is converted back afterwards,
			// so other fields keep '#' and any '#' already in email also turns into '@'.
			xmlString = xmlString.Replace('@', '#');

			// Only one character is dropped; for example, a single stray byte after
			// </atriacallazo> is cut, but two would still break parsing.
			if(!xmlString.EndsWith("</atriacallazo>"))
				xmlString = xmlString.Substring(0, xmlString.Length - 1);
			
			using var sr = new StringReader(xmlString);
			XmlSerializer serializer = new XmlSerializer(typeof(Ramal));
			var ramal = (Ramal)serializer.Deserialize(sr);
			ramal.email = ramal.email.Replace('#', '@');
			// This replaces the stored Ramal; ProgrammingRamalService then marks the programming
			// as received.
			PABXCommunicationManager.Instance.Ramal = ramal;
		}

		public static void ParseCategoryRamalXML(string xmlString)
		{
			xmlString = xmlString.Replace("\0", string.Empty);
		
			if(!xmlString.EndsWith("</categoriaramal>"))
				xmlString = xmlString.Substring(0, xmlString.Length - 1);
			
			using var sr = new StringReader(xmlString);
			XmlSerializer serializer = new XmlSerializer(typeof(CategoryRamal));
			var categoryRamal = (CategoryRamal)serializer.Deserialize(sr);
			PABXCommunicationManager.Instance.CategoryRamal = categoryRamal;
		}

		public static Dictionary<string, string> ParseProvisioningXML(string xmlString)
		{
			xmlString = xmlString.Replace("\0", string.Empty);
			
			if(!xmlString.EndsWith("</cmds>"))
                xmlString = xmlString.Substring(0, xmlString.Length-1);
            
            Dictionary<string, string> cmds = new Dictionary<string, string>();
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;

			doc.LoadXml(xmlString);

			// Each child needs <tpsel> and <valor> elements; a missing one throws on InnerText,
			// and a repeated tpsel key throws from Dictionary.Add.
			foreach (XmlNode node in doc.GetElementsByTagName("cmds").Item(0).ChildNodes)
			{
				XmlElement chave = node["tpsel"];
				XmlElement valor = node["valor"];

				Console.WriteLine("Capturado: " + chave.InnerText + "/" + valor.InnerText);

				cmds.Add(chave.InnerText, valor.InnerText);
			}
            
            return cmds;
		}

		public static string CreateSendProgRamalXML()
		{
			XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
			// Mapping the empty prefix to the empty namespace stops XmlSerializer from writing the
			// xsi and xsd declarations on the root.
			namespaces.Add("", "");

			XmlSerializer serializer = new XmlSerializer(typeof(Ramal));
			using var sw = new StringWriter();
			serializer.Serialize(sw, PABXCommunicationManager.Instance.Ramal, namespaces);
			// StringWriter reports UTF-16, so the XML declaration in the returned text says
			// utf-16.
			return sw.ToString();
		}
	}
}
