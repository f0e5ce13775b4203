// Plateforme ePMSI de remplacement : un petit serveur HTTP sur 127.0.0.1, pas la plateforme nationale.
// GET /test répond OK ; GET /info?finess=&annee=&periode=&champ=&statut= renvoie le fichier
// finess.annee.periode.champ.statut.txt de son dossier (lignes CLE=valeur), 404 sans fichier ;
// POST /depot/nom range le corps reçu dans son dossier sous ce nom. Chaque requête est affichée.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Quatevia.ePMSI
{
    public static class Plateforme
    {
        /// <summary>
        /// Lance la plateforme : Quatevia.ePMSI.exe port dossier.
        /// </summary>
        public static void Main(string[] args)
        {
            Demarrer(int.Parse(args[0]), args[1]);
            Console.WriteLine("Plateforme ePMSI de remplacement sur le port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Démarre le serveur dans un fil de fond ; Stop() sur l'écouteur rendu l'arrête.
        /// </summary>
        public static HttpListener Demarrer(int port, string dossier)
        {
            Directory.CreateDirectory(dossier);
            HttpListener ecouteur = new HttpListener();
            ecouteur.Prefixes.Add("http://127.0.0.1:" + port + "/");
            ecouteur.Start();
            new Thread(() => Servir(ecouteur, dossier)) { IsBackground = true }.Start();
            return ecouteur;
        }

        private static void Servir(HttpListener ecouteur, string dossier)
        {
            while (ecouteur.IsListening)
            {
                HttpListenerContext contexte;
                try
                {
                    contexte = ecouteur.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                HttpListenerRequest requete = contexte.Request;
                Console.WriteLine(requete.HttpMethod + " " + requete.Url.PathAndQuery);
                string[] chemin = requete.Url.AbsolutePath.Trim('/').Split('/');
                byte[] reponse = Encoding.UTF8.GetBytes("OK");
                if (chemin[0] == "info")
                {
                    string fichier = Path.Combine(dossier, string.Join(".", requete.QueryString["finess"], requete.QueryString["annee"],
                        requete.QueryString["periode"], requete.QueryString["champ"], requete.QueryString["statut"]) + ".txt");
                    reponse = File.Exists(fichier) ? File.ReadAllBytes(fichier) : null;
                }
                else if (chemin[0] == "depot" && chemin.Length == 2 && requete.HttpMethod == "POST")
                {
                    using (FileStream sortie = File.Create(Path.Combine(dossier, Path.GetFileName(Uri.UnescapeDataString(chemin[1])))))
                    {
                        requete.InputStream.CopyTo(sortie);
                    }
                }
                else if (chemin[0] != "test")
                {
                    reponse = null;
                }
                contexte.Response.StatusCode = reponse == null ? 404 : 200;
                contexte.Response.Close(reponse ?? new byte[0], false);
            }
        }
    }
}
