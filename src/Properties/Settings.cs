using System.Configuration;

namespace Quatevia.LotasBase.Properties
{
    /// <summary>
    /// Paramètres de la Lotas : répertoires de travail et de sauvegarde, lus dans la configuration de l'hôte.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Répertoire de travail, terminé par un séparateur.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("Travail/")]
        public string RepertoireTravail
        {
            get
            {
                return (string)this["RepertoireTravail"];
            }
            set
            {
                this["RepertoireTravail"] = value;
            }
        }

        /// <summary>
        /// Répertoire de sauvegarde.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("Sauvegarde")]
        public string RepertoireSauvegarde
        {
            get
            {
                return (string)this["RepertoireSauvegarde"];
            }
            set
            {
                this["RepertoireSauvegarde"] = value;
            }
        }
    }
}
