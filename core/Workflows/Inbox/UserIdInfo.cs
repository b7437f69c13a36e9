/*
 * A user's id with the user name, as ChoiceTargetOUUsers lists them.
 */
namespace Peltafen.Compliance.Workflows.Inbox
{
    public class UserIdInfo
    {
        public long Id { get; set; }

        public string UserName { get; set; }
    }
}
