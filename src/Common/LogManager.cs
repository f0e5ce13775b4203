using System;
using System.Diagnostics;

namespace Quatevia.LotasBase.Common
{
    /// <summary>
    /// Écrit les traces de la bibliothèque ; l'hôte choisit où elles vont (écouteurs de System.Diagnostics.Trace).
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Écrit une ligne de trace horodatée.
        /// </summary>
        /// <param name="message">Texte de la trace.</param>
        public static void trace(string message)
        {
            Trace.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + message);
        }
    }
}
