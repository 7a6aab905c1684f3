/*
 * Contact channel values are Email 1 and SMS 2; zero names no channel.
 */
namespace Models.Utility.Constants;

public enum PreferredContact
{
    Email = 1,
    SMS = 2
}
