/*
 * Holds the static data string and the database the Custodian deserializes from it.
 */
using System.Web;
using HardCore.Blackboard;

namespace GaldaTec.RulesEngine
{
    public class StaticData
    {
        public Database data;
        public string staticDataString;
        public virtual void BootStrap() {
        }

        public StaticData(Custodian custodian, string staticDataString)
        {
            // Runs before both fields are set, so overrides see them null.
            BootStrap();
            this.staticDataString = staticDataString;
            data = custodian.DeserializeDatabase(staticDataString);
        }
    }
}
