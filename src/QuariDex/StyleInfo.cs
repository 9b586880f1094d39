/*
 * Holds a style's id, name and description strings (all empty by default), a thumbnail image and
 * two flags.
 */
using System.Windows.Media;

namespace QuariDex {
  internal sealed class StyleInfo {
    public string Id = "", NameTh = "", NameEn = "", DescTh = "", DescEn = "";
    public ImageSource Thumb;
    public bool BackArt, Admin;
  }
}
