/*
 * Looks up display strings by key from an XML list of Local entries, which is loaded into a static
 * map on the first lookup. Load reads the LocalisationFile of the most recently constructed
 * instance, so such a component must exist before the first call. An unknown key is added with the
 * key itself as both texts.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace Assets.Script.Tools
{
	public class Local
	{
		public string Key;
		public string EN;
		public string RU;
	}
	
	
	public class Localisation : MonoBehaviour
	{
		public TextAsset LocalisationFile;
		
		private static Localisation m_This;
		public Localisation()
		{
			m_This = this;
		}
		
		private static Dictionary<string, Local> m_Map = new Dictionary<string, Local>();
		
		private static int RU_EN = 0;
		
		private static bool m_Loaded = false;
		
		public void Start ()
		{
		}
		
		public static string Local(string _Key)
		{
			if(!m_Loaded)
			{
				Load();
				m_Loaded = true;
			}
			
			Local local;
			
			if(m_Map.ContainsKey(_Key))
			{
				local = m_Map[_Key];
			}
			else
			{
				local = new Local();
				local.Key = _Key;
				local.EN = _Key;
				local.RU = _Key;
				m_Map.Add(_Key, local);
				Save();
			}
			
			// RU_EN keeps its initial 0 here, so the RU text is returned.
			return RU_EN != 0 ? local.EN : local.RU;
		}
		
		private static void Save()
		{
		}
		
		private static void Load()
		{
			StringReader reader = new StringReader(m_This.LocalisationFile.text);
			XmlSerializer serializer = new XmlSerializer(typeof(List<Local>));
			List<Local> locals = serializer.Deserialize(reader) as List<Local>;
			
			foreach(Local local in locals)
			{
				// A key that appears twice in the file makes Add throw during loading.
				m_Map.Add(local.Key, local);
			}
		}
   }
}
