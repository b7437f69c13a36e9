using Abp.DynamicEntityProperties;
using Abp.UI.Inputs;
using Peltafen.Compliance.Authorization.Users;

namespace Peltafen.Compliance.DynamicEntityProperties
{
    /// <summary>
    /// The input kinds a dynamic property may use and the entities properties may be attached to.
    /// </summary>
    public class AppDynamicEntityPropertyDefinitionProvider : DynamicEntityPropertyDefinitionProvider
    {
        public override void SetDynamicEntityProperties(IDynamicEntityPropertyDefinitionContext context)
        {
            context.Manager.AddAllowedInputType<SingleLineStringInputType>();
            context.Manager.AddAllowedInputType<CheckboxInputType>();
            context.Manager.AddAllowedInputType<ComboboxInputType>();

            context.Manager.AddEntity<User, long>();
        }
    }
}
