/*
 * Declares a magnifier callback taking EventArgsMagnifier and a three-value status enum.
 */
using System.Windows;
using ClipSharpView;

namespace CameraSharpView

{
    public delegate void MagnifierStatusChangeHandler(EventArgsMagnifier e);


    public enum enumMagnifier { Begin, Complete, Cancel };

}
