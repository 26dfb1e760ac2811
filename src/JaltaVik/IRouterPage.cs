using System.Collections.Generic;

namespace JaltaVik
{
    /// <summary>
    /// One page of the router's web interface, read from its HTML.
    /// </summary>
    internal interface IRouterPage
    {
        /// <summary>
        /// True if another page must be loaded before this one.
        /// </summary>
        bool RequirePreparationPage { get; }

        /// <summary>
        /// The page's path on the router.
        /// </summary>
        string SourceUrl { get; }

        /// <summary>
        /// The values read, one per line.
        /// </summary>
        string Description { get; }

        void SetDefault();

        /// <summary>
        /// True if no parse errors were found; the errors are given in the errors list.
        /// </summary>
        bool Parse(string page, out List<string> errors);
    }
}
