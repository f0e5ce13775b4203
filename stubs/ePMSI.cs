// Remplaçant de la bibliothèque cliente de la plateforme ePMSI (Quatevia.ePMSI) : seuls les membres
// appelés par la Lotas. Les échanges passent en HTTP par la plateforme de remplacement (Plateforme.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using Quatevia.Outils.ZipLib;

namespace Quatevia.ePMSI
{
    /// <summary>
    /// Configuration du client EPOP, lue dans EPOPClient.xml à côté du programme.
    /// </summary>
    public class EPOPClientConfiguration
    {
        public bool DirectConnect { get; set; }
        public string EpmsiURL { get; set; }
        public string EpmsiUser { get; set; }
        public string EpmsiPassword { get; set; }
        public bool UseProxy { get; set; }
        public string ProxyHost { get; set; }
        public int ProxyPort { get; set; }
        public bool UseProxyAutentification { get; set; }
        public string ProxyUser { get; set; }
        public string ProxyPassword { get; set; }
        public string EpopServerIP { get; set; }
        public int EpopServerPort { get; set; }
        public bool EncryptTransmission { get; set; }

        /// <summary>
        /// Lit la configuration : chaque élément du fichier donne la propriété du même nom.
        /// </summary>
        public void LoadFromFile()
        {
            XmlDocument document = new XmlDocument();
            document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EPOPClient.xml"));
            foreach (XmlElement element in document.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                System.Reflection.PropertyInfo propriete = this.GetType().GetProperty(element.Name);
                propriete.SetValue(this, Convert.ChangeType(element.InnerText, propriete.PropertyType));
            }
        }
    }

    /// <summary>
    /// Connexion à la plateforme.
    /// </summary>
    public class Transmitter
    {
        private readonly string url;
        private readonly IWebProxy proxy;
        private readonly ICredentials identifiants;

        public Transmitter(string url, IWebProxy proxy, ICredentials identifiants)
        {
            this.url = url.TrimEnd('/') + "/";
            this.proxy = proxy;
            this.identifiants = identifiants;
        }

        internal HttpWebRequest Requete(string chemin)
        {
            HttpWebRequest requete = (HttpWebRequest)WebRequest.Create(this.url + chemin);
            requete.Proxy = this.proxy;
            requete.Credentials = this.identifiants;
            return requete;
        }

        internal static string Lire(WebRequest requete)
        {
            using (WebResponse reponse = requete.GetResponse())
            using (StreamReader lecteur = new StreamReader(reponse.GetResponseStream()))
            {
                return lecteur.ReadToEnd();
            }
        }

        /// <summary>
        /// Teste la connexion ; lève une exception quand la plateforme ne répond pas.
        /// </summary>
        public void TestURL()
        {
            Lire(this.Requete("test"));
        }

        internal void Envoyer(string fichier)
        {
            HttpWebRequest requete = this.Requete("depot/" + Uri.EscapeDataString(Path.GetFileName(fichier)));
            requete.Method = "POST";
            byte[] contenu = File.ReadAllBytes(fichier);
            using (Stream flux = requete.GetRequestStream())
            {
                flux.Write(contenu, 0, contenu.Length);
            }
            Lire(requete);
        }
    }

    /// <summary>
    /// Panier des fichiers à transmettre.
    /// </summary>
    public class Basket
    {
        internal readonly List<string> Fichiers = new List<string>();

        public Basket(string nom)
        {
        }

        public Transmitter Transmitter { get; private set; }

        public void AddFile(string fichier)
        {
            this.Fichiers.Add(fichier);
        }

        /// <summary>
        /// Connexion directe à l'URL ePMSI, par un proxy s'il est demandé.
        /// </summary>
        public void Connect(string url, string utilisateur, string motDePasse, bool useProxy, string proxyHost, int proxyPort,
            bool useProxyAutentification, string proxyUser, string proxyPassword)
        {
            this.Transmitter = new Transmitter(url, Tools.Library.CreateProxy(useProxy, proxyHost, proxyPort, useProxyAutentification, proxyUser, proxyPassword),
                new NetworkCredential(utilisateur, motDePasse));
        }

        /// <summary>
        /// Connexion par l'adresse et le port du serveur EPOP.
        /// </summary>
        public void Connect(string adresse, int port, string utilisateur, string motDePasse, bool chiffre)
        {
            this.Transmitter = new Transmitter((chiffre ? "https://" : "http://") + adresse + ":" + port, null,
                new NetworkCredential(utilisateur, motDePasse));
        }
    }

    /// <summary>
    /// Transmission des paniers à la plateforme.
    /// </summary>
    public static class ClientTransmitter
    {
        /// <summary>
        /// Connecte le panier comme le dit la configuration.
        /// </summary>
        internal static void Connecter(Basket basket, EPOPClientConfiguration configuration)
        {
            if (configuration.DirectConnect)
            {
                basket.Connect(configuration.EpmsiURL, configuration.EpmsiUser, configuration.EpmsiPassword, configuration.UseProxy,
                    configuration.ProxyHost, configuration.ProxyPort, configuration.UseProxyAutentification, configuration.ProxyUser, configuration.ProxyPassword);
            }
            else
            {
                basket.Connect(configuration.EpopServerIP, configuration.EpopServerPort, configuration.EpmsiUser,
                    configuration.EpmsiPassword, configuration.EncryptTransmission);
            }
        }

        /// <summary>
        /// Envoie chaque fichier du panier ; vrai quand tous sont passés.
        /// </summary>
        public static bool TransmitBasket(Basket basket, EPOPClientConfiguration configuration)
        {
            try
            {
                Connecter(basket, configuration);
                foreach (string fichier in basket.Fichiers)
                {
                    basket.Transmitter.Envoyer(fichier);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Archive EPOP : un zip des fichiers ajoutés et d'un descripteur XML de ses propriétés.
    /// </summary>
    public class ePOPArchive
    {
        private readonly QuateviaZipNetLib zip = new QuateviaZipNetLib();

        public string Annee { get; set; }
        public string ApplicationCible { get; set; }
        public string ApplicationGeneratrice { get; set; }
        public string ArchiveFilePath { get; set; }
        public string ArchiveID { get; set; }
        public string ChampPMSI { get; set; }
        public string Commentaire { get; set; }
        public string DatafileName { get; set; }
        public string Finess { get; set; }
        public string NbPartiesArchive { get; set; }
        public string NumeroArchive { get; set; }
        public string Periode { get; set; }
        public string RepertoireTemporaire { get; set; }
        public string SignatureApplicationGeneratrice { get; set; }
        public string Statut { get; set; }
        public string TypeArchive { get; set; }

        public void ajoutFichier(string fichier)
        {
            this.zip.AddFileToZip(fichier);
        }

        /// <summary>
        /// Écrit le descripteur dans le répertoire temporaire, puis l'archive à ArchiveFilePath.
        /// </summary>
        public void construitArchive()
        {
            string descripteur = Path.Combine(this.RepertoireTemporaire, Path.GetFileNameWithoutExtension(this.ArchiveFilePath) + ".xml");
            new XElement("ePOPArchive", this.GetType().GetProperties().Where(p => p.GetValue(this) != null)
                .Select(p => new XElement(p.Name, p.GetValue(this)))).Save(descripteur);
            this.zip.AddFileToZip(descripteur);
            this.zip.ZipFileName = this.ArchiveFilePath;
            try
            {
                this.zip.Zip();
            }
            finally
            {
                File.Delete(descripteur);
            }
        }
    }
}

namespace Quatevia.ePMSI.Tools
{
    public static class Library
    {
        /// <summary>
        /// Proxy de la configuration, ou null sans proxy.
        /// </summary>
        public static WebProxy CreateProxy(bool useProxy, string hote, int port, bool authentification, string utilisateur, string motDePasse)
        {
            if (!useProxy)
            {
                return null;
            }
            WebProxy proxy = new WebProxy(hote, port);
            if (authentification)
            {
                proxy.Credentials = new NetworkCredential(utilisateur, motDePasse);
            }
            return proxy;
        }
    }
}
