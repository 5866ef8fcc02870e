using Aurelia.Interface.Bloodsuger;

namespace SystemCore.UIInterface
{
    public class BloodsugerFactory:IBloodsugerFactory
    {
        public IBloodsuger CreateBloodsugerBehave()
        {
            return (IBloodsuger)new Bloodsuger();
        }
    }
}
