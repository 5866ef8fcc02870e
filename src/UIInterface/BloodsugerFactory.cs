/*
 * Each call returns a new, separate Bloodsuger, exposed only as IBloodsuger.
 */
using Aurelia.Interface.Bloodsuger;

namespace SystemCore.UIInterface
{
    public class BloodsugerFactory:IBloodsugerFactory
    {
        public IBloodsuger CreateBloodsugerBehave()
        {
            return new Bloodsuger();
        }
    }
}
