/*
 * Names the two kinds of user; SharedPreferencesManager stores each one's tutorial flag under the
 * member's name, so renaming a member makes its stored flag read as unseen.
 */
namespace MELBETRA.DROID
{
    public enum UserOnboardingType
    {
        Client,
        Customer
    }
}
