/*
 * Removes every delegate in an Action's invocation list from the passed-in reference, returning
 * early on null.
 */
using System;


public static class ActionExtension
{
    public static void Scrub(this Action toScrub)
    {
        if (toScrub == null) return;

        foreach (Delegate d in toScrub.GetInvocationList()) toScrub -= (Action)d;
    }
}
