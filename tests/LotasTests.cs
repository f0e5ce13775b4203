using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Quatevia.ePMSI;
using Quatevia.LotasBase.Common;
using Quatevia.LotasBase.Domaine;
using Quatevia.LotasBase.Properties;
using Quatevia.LotasBase.Service;
using Xunit;

namespace Quatevia.LotasBase.Tests
{
    /// <summary>
    /// Les travaux de la Lotas, contre la plateforme de remplacement démarrée pour chaque test sur un port libre.
    /// </summary>
    public class LotasTests : IDisposable
    {
        private const string Finess = "123456789";
        /// <summary>
        /// The trailing separator lets names be appended directly, as in racine + "travail/".
        /// </summary>
        private readonly string racine = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";
        private readonly int port;
        private readonly HttpListener ecouteur;

        public LotasTests()
        {
            // Binding port 0 makes the system pick a free port, which is released again so that
            // the platform's HttpListener can take it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            this.port = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            this.ecouteur = Plateforme.Demarrer(this.port, this.racine + "plateforme");
            Settings.Default.RepertoireTravail = this.racine + "travail/";
            Settings.Default.RepertoireSauvegarde = this.racine + "sauvegarde";
            // Without a DirectConnect element set to true, the client connects by server address
            // and port; EncryptTransmission is absent, so it stays false and plain http is used.
            this.Configurer(false);
        }

        public void Dispose()
        {
            // Closing the listener makes GetContext fail in the platform thread, which ends its
            // loop.
            this.ecouteur.Close();
            Directory.Delete(this.racine, true);
        }

        /// <summary>
        /// Écrit la configuration cliente : connexion directe par l'URL, ou par l'adresse et le port du serveur.
        /// </summary>
        private void Configurer(bool directConnect)
        {
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EPOPClient.xml"),
                "<EPOPClientConfiguration><DirectConnect>" + directConnect + "</DirectConnect><EpmsiURL>http://127.0.0.1:" + this.port
                + "/</EpmsiURL><EpopServerIP>127.0.0.1</EpopServerIP><EpopServerPort>" + this.port + "</EpopServerPort></EPOPClientConfiguration>");
        }

        private string Fichier(string nom, string contenu)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(this.racine + nom));
            File.WriteAllText(this.racine + nom, contenu);
            return this.racine + nom;
        }

        /// <summary>
        /// The platform answers an info request with the file
        /// finess.annee.periode.champ.statut.txt, so this serves year 2015, period 3, field
        /// PMSI_MCO and the given status.
        /// </summary>
        private void Details(string statut, string contenu)
        {
            this.Fichier("plateforme/" + Finess + ".2015.3.PMSI_MCO." + statut + ".txt", contenu);
        }

        /// <summary>
        /// A missing entry makes GetEntry return null, and the test fails on Open.
        /// </summary>
        private static string Lire(ZipArchive zip, string entree)
        {
            using (StreamReader lecteur = new StreamReader(zip.GetEntry(entree).Open()))
            {
                return lecteur.ReadToEnd();
            }
        }

        [Fact]
        public void ExtensionDuTheme()
        {
            Assert.Equal("OBE", Tools.GetFileExtensionTheme(Tools.Theme.OBE));
            // An undefined theme value yields an empty extension rather than an exception.
            Assert.Equal("", Tools.GetFileExtensionTheme((Tools.Theme)99));
        }

        [Fact]
        public void ArchiveEpop_ZipDuFichierEtDuDescripteur_VideEnEchec()
        {
            string donnees = this.Fichier("lotas.txt", "donnees");
            string archive = Tools.EcrireArchiveEpop(donnees, Finess, "25032015143005", "Active", Tools.Theme.OBE, "SIG", "2015", "03");

            // The archive is named finess.annee.mois.date.theme.zip, and its descriptor carries
            // the same name with .xml.
            Assert.Equal(this.racine + "travail/Epop/" + Finess + ".2015.03.25032015143005.OBE.zip", archive);
            using (ZipArchive zip = ZipFile.OpenRead(archive))
            {
                Assert.Equal("donnees", Lire(zip, "lotas.txt"));
                Assert.Contains("<SignatureApplicationGeneratrice>SIG</SignatureApplicationGeneratrice>", Lire(zip, Finess + ".2015.03.25032015143005.OBE.xml"));
            }
            // A missing data file yields an empty path instead of an exception.
            Assert.Equal("", Tools.EcrireArchiveEpop(this.racine + "absent.txt", Finess, "25032015143005", "Active", Tools.Theme.OBE, "SIG", "2015", "03"));
        }

        [Fact]
        public void Sauvegarde_ZipDuXmlEtDuTqp_ErreurLevee()
        {
            string xml = this.Fichier("lotas.xml", "<lotas/>");
            string txt = this.Fichier("lotas.txt", "tqp");
            Tools.EcrireSauvegarde(xml, txt, Finess, "25032015143005", Tools.Theme.CA, "2015", "03");

            // Unlike the ePOP archive, the save name has no dot between the date and the theme,
            // and the entries keep the order xml, then txt.
            using (ZipArchive zip = ZipFile.OpenRead(this.racine + "sauvegarde/" + Finess + ".2015.03.25032015143005CA.zip"))
            {
                Assert.Equal(new[] { "lotas.xml", "lotas.txt" }, zip.Entries.Select(e => e.Name));
            }
            Assert.Throws<LotasException>(() => Tools.EcrireSauvegarde(this.racine + "absent.xml", txt, Finess, "25032015143005", Tools.Theme.CA, "2015", "03"));
        }

        [Fact]
        public void Transmission_SeulementAnneeEtDateEgales()
        {
            string archive = Tools.EcrireArchiveEpop(this.Fichier("lotas.txt", "donnees"), Finess, "25032015143005", "Active", Tools.Theme.OBE, "SIG", "2015", "03");
            string recue = this.racine + "plateforme/" + Path.GetFileName(archive);

            // The year 2014 differs from the archive's 2015, and 14:30:06 differs from the archive
            // date 25032015143005, so neither call sends anything.
            Tools.TransmissionArchive("2014", "LOTAS\t2015-03-25 14:30:05", Tools.Theme.OBE);
            Tools.TransmissionArchive("2015", "LOTAS\t2015-03-25 14:30:06", Tools.Theme.OBE);
            Assert.False(File.Exists(recue));

            // The second tab-separated piece, 2015-03-25 14:30:05, matches the archive date, so
            // the archive is posted and the platform stores identical bytes.
            Tools.TransmissionArchive("2015", "LOTAS\t2015-03-25 14:30:05", Tools.Theme.OBE);
            Assert.Equal(File.ReadAllBytes(archive), File.ReadAllBytes(recue));
        }

        [Fact]
        public void InfosPMSI_SelonLeStatut()
        {
            this.Configurer(true);
            // ETAT is not an EnumInfoPMSI name and is stored under its text key; the region flag
            // Oui is read from its value.
            this.Details("Actif_Cotise", "NOM_ARCHIVE=ARCH\nSIGNATURE_ARCHIVE=SIG\nETAT=Validation régionale : Oui\n");
            ImporterSrv importeur = new ImporterSrv();

            Assert.True(importeur.ChargerInfoPMSI(Finess, 2015, 3, Statut.Active));
            Assert.Equal("ARCH", importeur.NomArchivePMSI);
            Assert.Equal("SIG", importeur.SignatureArchivePMSI);
            Assert.Equal("Oui", importeur.Region_validated);

            // Le statut inactif demande les informations d'alimentation, que la plateforme n'a pas.
            Assert.True(importeur.ChargerInfoPMSI(Finess, 2015, 3, Statut.Inactive));
            Assert.Null(importeur.InfoPMSI);
            Assert.Equal("Archive", importeur.NomArchivePMSI);
            Assert.Equal("Non", importeur.Region_validated);
        }

        [Fact]
        public void PlateformeInjoignable()
        {
            // With the listener stopped, the connection fails before any HTTP status is returned.
            this.ecouteur.Stop();
            ImporterSrv importeur = new ImporterSrv();

            Assert.False(importeur.ChargerInfoPMSI(Finess, 2015, 3, Statut.Active));
            LotasException erreur = Assert.Throws<LotasException>(() => importeur.RecupereFichierValiderEPmsi(Finess, 2015, 3, Statut.Active, "MCO", this.racine + "sauvegarde"));
            Assert.Equal("Vos informations ePMSI sont incorrectes", erreur.Message);
        }

        [Fact]
        public void FichierValide_TrouveDansLaSauvegarde()
        {
            // ARCH.* matches three files; the two annex endings are filtered out, and
            // ARCH.archive.txt holds the expected signature SIG.
            this.Details("Actif_Cotise", "NOM_ARCHIVE=ARCH\nSIGNATURE_ARCHIVE=SIG\nETAT=Validation régionale : Oui");
            string valide = this.Fichier("sauvegarde/ARCH.txt", "valide");
            this.Fichier("sauvegarde/ARCH.archive.txt", "SIG");
            this.Fichier("sauvegarde/ARCH.xml.txt", "");

            Assert.Equal(valide, new ImporterSrv().RecupereFichierValiderEPmsi(Finess, 2015, 3, Statut.Active, "MCO", this.racine + "sauvegarde"));
        }

        [Fact]
        public void FichierValide_SansNomDArchive_VideSansRecherche()
        {
            this.Details("Actif_Cotise", "SIGNATURE_ARCHIVE=SIG");

            // The folder does not exist, yet no error is raised, which shows that the search is
            // skipped when NOM_ARCHIVE is missing.
            Assert.Equal("", new ImporterSrv().RecupereFichierValiderEPmsi(Finess, 2015, 3, Statut.Active, "MCO", this.racine + "absent"));
        }

        [Fact]
        public void FichierValide_SansValidationRegionale_OuErreurEPmsi()
        {
            this.Details("Actif_Cotise", "NOM_ARCHIVE=ARCH\nSIGNATURE_ARCHIVE=SIG\nETAT=Validation régionale : Non");
            this.Fichier("sauvegarde/ARCH.txt", "valide");
            string sauvegarde = this.racine + "sauvegarde";
            ImporterSrv importeur = new ImporterSrv();

            // Without regional validation, the returned path is the anonymised name
            // ARCH_anonyme.txt in the save folder, joined with a backslash.
            Assert.Equal(sauvegarde + "\\ARCH_anonyme.txt", importeur.RecupereFichierValiderEPmsi(Finess, 2015, 3, Statut.Active, "MCO", sauvegarde));

            // The annex signature AUTRE differs from SIG, so the incoherence message is returned
            // instead of a path.
            this.Fichier("sauvegarde/ARCH.archive.txt", "AUTRE");
            Assert.Equal(StringValue.EPOP_RETOUR_REPERTOIRE_FICHIER_INCORRECTE, importeur.RecupereFichierValiderEPmsi(Finess, 2015, 3, Statut.Active, "MCO", sauvegarde));

            // The annex file stays but is filtered, so no ARCH file is left to find.
            File.Delete(sauvegarde + "/ARCH.txt");
            Assert.StartsWith("Le fichier ARCH n'a pas été retrouvé", importeur.RecupereFichierValiderEPmsi(Finess, 2015, 3, Statut.Active, "MCO", sauvegarde));
        }
    }
}
