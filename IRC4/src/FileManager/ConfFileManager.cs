using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Soap;
using IRC4.Structures;

namespace IRC4.FileManager
{
	public class ConfFileManager
	{

		#region Evenement

		/// <summary>
		/// Déclaration des delegate utilisé pour lancer les messages
		/// sur les Boite de dialogue
		/// </summary>
		public event MessageIHMManager MessageIHMEvent
		{
			add{m_MessageIHMEvent+=value;}
			remove{m_MessageIHMEvent-=value;}
		}

		#endregion

		#region Attributs

		private IRC_Config[] pConfigIRC;

		/// <summary>
		/// Instanciation du delegate
		/// </summary>
		private MessageIHMManager m_MessageIHMEvent; 

		#endregion

		#region Constructeur

		#endregion

		#region Methode

		/// <summary>
		/// Sauvegarde la configuration courante sous format XML
		/// </summary>
		/// <param name="ConfigIRC"></param>
		/// <returns></returns>
		public bool SaveConfiguration(IRC_Config[] ConfigIRC)
		{
			SaveFileDialog saveFileDialog=new SaveFileDialog();
			
			try
			{
				pConfigIRC=ConfigIRC;

				saveFileDialog.Filter="Fichiers XML (*.xml)|*.xml";
				saveFileDialog.Title="Choose or Define your Configuration File...";
				if(saveFileDialog.ShowDialog()==DialogResult.OK)
				{
	
					MessageIHM("Saving Configuration Structure...",false);

					using(FileStream MyFile=new FileStream(saveFileDialog.FileName,FileMode.Create))
					{
						SoapFormatter MyFormatter=new SoapFormatter();
				
						MyFormatter.Serialize(MyFile,ConfigIRC);
				
						MyFile.Close();
					}
				
					MessageIHM("Configuration Saved.",false);

					return true;
				}
				return false;

			}
			catch(Exception Err)
			{
				MessageIHM(Err.Message,true);
				return false;
			}

		}

		/// <summary>
		/// Importe une configuration depuis un fichier XML
		/// </summary>
		/// <param name="ConfigIRC"></param>
		/// <returns></returns>
		public bool ImportConfiguration(ref IRC_Config[] ConfigIRC)
		{
			OpenFileDialog OpenFile=new OpenFileDialog();
			try	
			{
				OpenFile.Filter="Fichiers XML (*.xml)|*.xml";
				OpenFile.Title="Choose your Configuration File...";
				if(OpenFile.ShowDialog()==DialogResult.OK)
				{
					MessageIHM("Importing Configuration Structure...",false);

					using(FileStream MyFile=new FileStream(OpenFile.FileName,FileMode.Open,FileAccess.Read))
					{
						SoapFormatter MyFormatter=new SoapFormatter();
						MyFormatter.Binder=new ConfigurationBinder();

						//Process pour récuperer
						pConfigIRC=(IRC_Config[])MyFormatter.Deserialize(MyFile);

						//Process pour passer la structure obtenue comme paramètre par référence
						ConfigIRC=pConfigIRC;

						MyFile.Close();
					}

					MessageIHM("Configuration Structure Successfull Imported.",false);

					return true;
				}
				return false;

			}
			catch(Exception Err)
			{
				MessageIHM(Err.Message,true);
				return false;
			}
		}
		
		/// <summary>
		/// Permet l'envoi de messages sur les composants IHMs
		/// </summary>
		/// <param name="Message"></param>
		/// <param name="Error"></param>
		private void MessageIHM(string Message,bool Error)
		{
			//On demande un affichage sur les  la boite de dialogue 
			m_MessageIHMEvent(Message,Error);
			//Mise a jour des fenetre
			Application.DoEvents();
		}

		/// <summary>
		/// Lets the reader build only the configuration's own structures and the framework types
		/// they hold (lists, strings, numbers and arrays of these); any other type refuses the file.
		/// </summary>
		private class ConfigurationBinder : System.Runtime.Serialization.SerializationBinder
		{
			public override Type BindToType(string assemblyName,string typeName)
			{
				Type Found=Type.GetType(typeName+", "+assemblyName);
				Type Element=Found;
				while(Element!=null&&Element.IsArray)Element=Element.GetElementType();
				if(Element==null||!(Element.Namespace=="IRC4.Structures"||Element.IsPrimitive||Element==typeof(string)||Element==typeof(object)||Element==typeof(System.Collections.ArrayList)))
					throw new System.Runtime.Serialization.SerializationException("Type not allowed in a configuration file : "+typeName);
				return Found;
			}
		}

		#endregion

	}
}
