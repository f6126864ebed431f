/*
 * One credited role and the list of names shown under it, serializable.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class CreditedRole
{
    public string Role;
    public List<String> Names;
}
