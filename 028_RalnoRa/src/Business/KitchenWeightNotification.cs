/*
 * Field-less EventArgs subclass that signals a batch of kitchen weight orders was sent.
 */
using System;

namespace RalnoRa.Business
{
    public class KitchenWeightNotification:EventArgs
    {       
    public KitchenWeightNotification()
        {
        }
    }
}
