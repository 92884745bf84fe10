/*
 * Lists the weights a DFont can carry: normal, bold and light.
 */
namespace DView.Drawing;

public enum DFontWeight
{
    Normal,
    Bold,
    Light
}
