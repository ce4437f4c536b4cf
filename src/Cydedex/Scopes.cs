namespace Cydedex
{
    /// <summary>
    /// Whose entry a stored key addresses: the same for everyone (Default, Global), the current
    /// session, or the current user.
    /// </summary>
    public enum Scopes
    {
        Default = 0,
        Session = 1,
        User = 2,
        Global = 3
    }

    /// <summary>
    /// The scopes a session store can be keyed by; each value equals the matching Scopes member.
    /// </summary>
    public enum SessionIdentitySource
    {
        Default = Scopes.Default,
        Session = Scopes.Session,
        User = Scopes.User,
        Global = Scopes.Global
    }
}
