/*
 * Declares plain containers that only carry fields, plus two types with logic: a color scale and a
 * logger. ColorScale files a color and a label under the same numeric key in two dictionaries.
 * getPallete returns its live sorted dictionary rather than a copy, so a caller that edits the
 * result edits the scale itself. printLine hands each line to System.Diagnostics.Trace, so where
 * it appears depends on the trace listeners that are configured.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Color = System.Windows.Media.Color;

// размеры светопроема и помещения для расчетной точки
public struct DataOfCalcPoint
{
    public double B, H, Tw, D, Bl, Br, Th, Tl, Tr, Pl, Pr, TwBalcone, X, Y, Z;
    public int typeOfSvetoproem;
}

// параметры расчета, считанные с панели
public struct PARAM_OF_PANEL
{
    public DateTime calcDate;
    public TimeSpan calcTime;
    public DataOfCalcPoint paramCP;
    public int roomModel1, roomModel2;
    public double skyModel1, skyModel2;
    public double stepGrid;
    public int typeOfMKO, typeOfSvetoproem, value;
    public int windowModel1, windowModel2;
    public double depthRoom, widthRoom;
    public double hor, vert;
    public View view3d;
}

// ячейка сетки на грани
public class Cell
{
    public XYZ p0, p1, p2, p3;

    public Cell(XYZ p0, XYZ p1, XYZ p2, XYZ p3)
    {
        this.p0 = p0;
        this.p1 = p1;
        this.p2 = p2;
        this.p3 = p3;
    }
}

// значение диаграммы в точке грани
public struct EntityData
{
    public int id_face;
    public UV coord;
    public double value;
}

// коэффициенты яркости неба МКО
public class SkyBrightnessParams
{
    public double a, b, c, d, e;
}

// время расчета при данных параметрах
public struct TIMEstructNew
{
    public double stgr;
    public int wnd, wndacc, QR, N, nOgrFaces;
    /// <summary>
    /// Holds any struct in boxed form, so reading it back needs a cast to the exact type that was
    /// stored.
    /// </summary>
    public ValueType t;
}

// параметры изолинии
public class IsolineParams
{
    public Color color;
    public string text;
}

public enum FTypes { Gradient }

// цветовая шкала: значения анализа и палитра
public class ColorScale
{
    private List<double> values;
    private FTypes type;
    private string name;
    /// <summary>
    /// Sorted by key, so enumerating the palette runs from the lowest value to the highest.
    /// </summary>
    private SortedDictionary<double, Color> pallete = new SortedDictionary<double, Color>();
    private Dictionary<double, string> labels = new Dictionary<double, string>();

    public ColorScale(List<double> values, FTypes type, string name)
    {
        this.values = values;
        this.type = type;
        this.name = name;
    }

    public void AddColor(double key, Color color, string label)
    {
        // Indexer assignment rather than Add, so adding a key again replaces its color and label
        // instead of throwing.
        pallete[key] = color;
        labels[key] = label;
    }

    public SortedDictionary<double, Color> getPallete()
    {
        return pallete;
    }
}

// журнал ошибок расчета
public static class EntityManager
{
    public static void printLine(string line)
    {
        System.Diagnostics.Trace.WriteLine(line);
    }
}
