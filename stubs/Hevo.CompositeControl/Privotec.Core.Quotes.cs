// Stand-in for the absent host platform: the later host generation's spelling of the quote types
// (Privotec.Core). The values are the ones of Hevo.Core (the module's files of both generations
// share securities and fields); these names only reach them.
namespace Privotec.Core
{
    /// <summary>Privotec.Core.Security is a Hevo.Core.Security.</summary>
    public class Security : Hevo.Core.Security
    {
        public Security(string market, string code) : base(market, code)
        {
        }
    }

    /// <summary>Inherits the quote fields of Hevo.Core.QuoteFields.</summary>
    public class QuoteFields : Hevo.Core.QuoteFields
    {
        private QuoteFields()
        {
        }
    }

    public static class FieldEx
    {
        public static string GetFieldDisplayName(Hevo.Core.Protocols.Field field) => Hevo.Core.FieldEx.GetFieldDisplayName(field);
    }
}
