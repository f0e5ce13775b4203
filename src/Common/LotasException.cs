using System;

namespace Quatevia.LotasBase.Common
{
    /// <summary>
    /// Erreur de la Lotas ; sa construction trace la méthode, le message et la pile d'appels.
    /// </summary>
    public class LotasException : Exception
    {
        /// <summary>
        /// Construit l'erreur et la trace.
        /// </summary>
        /// <param name="message">Message de l'erreur.</param>
        /// <param name="stackTrace">Pile d'appels de l'erreur d'origine.</param>
        /// <param name="innerException">Erreur d'origine.</param>
        /// <param name="methodName">Méthode où l'erreur est survenue.</param>
        public LotasException(string message, string stackTrace, Exception innerException, string methodName)
            : base(message, innerException)
        {
            LogManager.trace("Erreur dans " + methodName + " : " + message + Environment.NewLine + stackTrace);
        }
    }
}
