/*
 * Extends FuseAPI with three public boolean flags, each defaulting to true.
 */
using UnityEngine;

public class FuseAPI_iOS : FuseAPI
{
    public bool logging                    = true;
    public bool persistent                 = true;
    public bool registerForPushNotifications = true;    
}
