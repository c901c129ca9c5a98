/*
 * Serializable holder for a login response: status, token, message, attempt, and the user's name,
 * emails, role and employer, all as strings.
 */
using System;
using UnityEngine;

[Serializable]
public class VelretorLoginData
{
    public string status, token, message, attempt, Name, ContactEmail, LoginEmail, Role, Employer;
}
