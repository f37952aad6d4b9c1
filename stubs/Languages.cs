/*
 * Stand-in for the CMS host's language branches (EPiServer.DataAbstraction), which no registry
 * serves here: the host adds the site's enabled languages to the list.
 */
using System.Collections.Generic;

namespace EPiServer.DataAbstraction
{
    public class LanguageBranch
    {
        public int ID { get; set; }
        public string LanguageID { get; set; }
        public string Name { get; set; }
    }

    public interface ILanguageBranchRepository
    {
        IList<LanguageBranch> ListEnabled();
    }

    public class LanguageBranchRepository : ILanguageBranchRepository
    {
        public List<LanguageBranch> Enabled { get; } = new List<LanguageBranch>();

        public IList<LanguageBranch> ListEnabled()
        {
            return Enabled.ToArray();
        }
    }
}
