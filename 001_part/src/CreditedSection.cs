/*
 * One credits section: its title and the roles credited within it, serializable.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class CreditedSection
{
    public string Section;
    public List<CreditedRole> Roles;
}
