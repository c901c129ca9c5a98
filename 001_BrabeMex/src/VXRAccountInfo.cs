using UnityEngine;

/// <summary>
/// Contains basic info about a VXR account.
/// </summary>
[System.Serializable]
public class VXRAccountInfo
{
    /// <summary>
    /// The account's unique numerical ID.
    /// </summary>
    public string id;

    /// <summary>
    /// The name to display for this account.
    /// </summary>
    public string name;

    /// <summary>
    /// The email associated with this account. (Not currently used for anything important.)
    /// </summary>
    public string email;

    /// <summary>
    /// The downloadable Profile Picture URL for this user.
    /// </summary>
    public string pfp;

    /// <summary>
    /// The role this user has on the website. This shouldn't be trusted as it could recently change.
    /// </summary>
    public string role;

    /// <summary>
    /// The organization this account is part of.
    /// </summary>
    public AccountGroup current_group;

    /// <summary>
    /// All strings start empty and the group is never null after construction.
    /// </summary>
    public VXRAccountInfo()
    {
        id = "";
        name = "";
        email = "";
        pfp = "";
        role = "";
        current_group = new AccountGroup();
    }

    /// <summary>
    /// The organization this account is part of.
    /// </summary>
    [System.Serializable]
    public class AccountGroup
    {
        /// <summary>
        /// The unique ID of this organization.
        /// </summary>
        public string id;

        /// <summary>
        /// The name of this organization.
        /// </summary>
        public string name;
        /// <summary>
        /// Empty defaults so a missing group still has readable fields.
        /// </summary>
        public AccountGroup()
        {
            id = "";
            name = "";
        }
    }
}
