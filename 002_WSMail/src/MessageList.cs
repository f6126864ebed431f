/*
 * Panel with no behaviour beyond what GUIPanel provides.
 */
using UnityEngine;

public class MessageList : GUIPanel {
}
