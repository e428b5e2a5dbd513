/*
 * A menu item whose icon URI is fixed by the constructor and can only be read afterwards.
 */
using System;

namespace RalnoRa.Framework;

public class ImageMenu : MenuItem
{
    private Uri _icon;
    public ImageMenu(Uri icon)
    {
        _icon = icon;
    }
    public Uri Icon
    {
        get { return _icon; }
    }
}
