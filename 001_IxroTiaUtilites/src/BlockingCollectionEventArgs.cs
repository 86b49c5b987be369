/*
 * Event argument type that adds no data to EventArgs.
 */
using System;

namespace IxroTia.Utilites
{
    public class BlockingCollectionEventArgs : EventArgs
    {
    }
}
