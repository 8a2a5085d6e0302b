/*
 * Common base for input and output channels, which hold a number, two display strings taken from
 * the same text lookup, and a mono flag. Subclasses override resetValues to restore their
 * defaults.
 */
using UnityEngine;

public class Channel {

    public byte chNumber;
    public string chName = JsonController.GetText(TextID.channel_name, "Ch name");
    public string chTitle = JsonController.GetText(TextID.channel_name, "Ch name");
    public bool isChMono;

    public virtual void resetValues(){ }
}
