/*
 * Builds a credits column of labels under this object when it wakes, then scrolls it upward on
 * request. Awake lays out the title, then each section's header, its roles and their names,
 * placing every label at CurrentOffset and moving that offset down by the label's height plus the
 * configured spacing. StartScrolling moves the column to just below the screen, and Update raises
 * it by ScrollSpeed per second until the bottom of the last name label passes the top of the
 * screen, then raises FinishedScrolling.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CreditsScroller : MonoBehaviour
{
    /// <summary>
    /// Starting with an empty handler lets the event be invoked without a null check.
    /// </summary>
    public event Action FinishedScrolling = () => { };
    
    [SerializeField] float SpacingBetweenSections = 200;
    [SerializeField] float SpacingBetweenRoles = 200;
    
    [SerializeField] float SpacingBetweenTitleAndCredits = 40;
    [SerializeField] float SpacingBetweenSectionAndRole = 200;
    [SerializeField] float SpacingBetweenRoleAndNames = 200;
    [SerializeField] float SpacingBetweenNames = 20;
    
    [SerializeField] float ScrollSpeed = 1;
    
    
    [SerializeField] string Title;
    [SerializeField] List<CreditedSection> CreditedSections;
    
    [SerializeField] Font TitleFont;
    [SerializeField] int TitleFontSize;
    
    [SerializeField] Font SectionFont;
    [SerializeField] int SectionFontSize;
    
    [SerializeField] Font RoleFont;
    [SerializeField] int RoleFontSize;
    
    [SerializeField] Font NameFont;
    [SerializeField] int NameFontSize;
    
    UICamera UICamera;
    
    /// <summary>
    /// Local position for the next label; AddSpacing only ever lowers its y, so items stack
    /// downward from the origin.
    /// </summary>
    Vector3 CurrentOffset;
    
    /// <summary>
    /// Only name labels are stored here, so the end of scrolling is measured from the last name
    /// added.
    /// </summary>
    UILabel LastCredit;
    
    public void StartScrolling()
    {
        Scrolling = true;
        transform.position = BottomOfScreen;
    }
    
    bool Scrolling = false;
    
    Vector3 TopOfScreen;
    Vector3 BottomOfScreen;
    
    Vector3 BottomOfCredits()
    {
        // The pivot is Top, so the local position is the label's top edge and subtracting its
        // height gives the bottom. For example, local y -900 with height 60 gives -960, which the
        // parent then turns into a world point.
        return LastCredit.transform.parent.TransformPoint(LastCredit.transform.localPosition.x, LastCredit.transform.localPosition.y - LastCredit.height, LastCredit.transform.localPosition.z);
    }
    
    void Update()
    {
        if(Scrolling)
        {
            // Translate up by scroll speed
            transform.Translate(0, Time.deltaTime * ScrollSpeed, 0);
            
            // If the bottom of our credits is at the same point on the screen, we're done
            if(BottomOfCredits().y > TopOfScreen.y)
            {
                Scrolling = false;
                FinishedScrolling();
            }
        }
    }
    
    void Awake()
    {
        // Any invocation of the event, including one from outside, stops Update from moving the
        // column.
        FinishedScrolling += () => { Scrolling = false; };
        
        
        // Find the top and bottom of the screen
        var cam = UnityEngine.Object.FindObjectOfType<UICamera>().camera;
        
        TopOfScreen = cam.ViewportToWorldPoint(new Vector3(.5f, 1, 0));
        // A viewport y of -0.1 is a tenth of the screen below the bottom edge, and every label
        // sits below the origin, so the column starts out of view.
        BottomOfScreen = cam.ViewportToWorldPoint(new Vector3(.5f, -.1f, 0));
        
        CurrentOffset = Vector3.zero;
        
        AddTitle();
        AddSections();
    }
    
    void AddTitle()
    {
        AddLabel(Title, TitleFont, TitleFontSize);
        AddSpacing(SpacingBetweenTitleAndCredits);
    }
    
    void AddSections()
    {
        foreach(var section in CreditedSections)
        {
            AddSection(section);
            AddSpacing(SpacingBetweenSections);
        }
    }
    
    void AddSection(CreditedSection section)
    {
        AddLabel(section.Section, SectionFont, SectionFontSize);
        AddSpacing(SpacingBetweenSectionAndRole);
        
        foreach(var role in section.Roles)
        {
            AddRole(role);
            AddSpacing(SpacingBetweenRoles);
        }
    }
    
    void AddRole(CreditedRole role)
    {
        AddLabel(role.Role, RoleFont, RoleFontSize);
        AddSpacing(SpacingBetweenRoleAndNames);
        
        foreach(var name in role.Names)
        {
            LastCredit = AddLabel(name, NameFont, NameFontSize);
            AddSpacing(SpacingBetweenNames);
        }
    }
    
    void AddSpacing(float spacing)
    {
        // Subtracting moves down because y grows upward in the parent's local space.
        CurrentOffset -= new Vector3(0, spacing, 0);
    }
    
    UILabel AddLabel(string text, Font font, int size)
    {
        var label = (new GameObject(text).AddComponent<UILabel>());
        
        label.pivot = UILabel.Pivot.Top;
        
        label.transform.parent = transform;
        
        label.transform.localPosition = CurrentOffset;
        
        label.color = new Color(.75f,.75f,.75f);
        
        label.text = text;
        
        label.trueTypeFont = font;
        
        label.fontSize = size;
        
        label.width = 1200;
        
        label.spacingY = 15;
        
        label.overflowMethod = UILabel.Overflow.ResizeHeight;
        
        label.transform.localScale = Vector3.one;
        
        label.CalculateBounds();
        
        // The label's height after ResizeHeight moves the offset, so the next item starts below it.
        // For example, a label 60 high pushes the next item down 60.
        AddSpacing(label.height);
        
        return label;
    }
}
