/*
 * Builds a hemisphere of cells around one calculation point on a face and paints each cell as a
 * colored DirectShape in the active view, optionally summing a per-cell value into cyvinor.
 * Settings such as sky type, date, time, grid step, value type, opening type and palette
 * transparency come from LightPanel, and the sun angles come from getVertAndHorAngleOfSun. Two
 * point grids from createCoordOfSemosphere, one of radius R_model for ray targets and one of
 * radius r for drawn cells, are walked in step: first as quadrilateral cells, then as triangles
 * closing onto the last point. A positive sky type colors every cell by sky brightness; otherwise
 * a ray from the point to each cell center is tested against obstacles, and only shaded cells are
 * drawn. The code works inside an already open transaction on doc and, for opening types above 1,
 * takes face elements out of ElementForIntersect and adds them back before the final return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using elvoTro;
using System.Windows.Media;

/// <summary>
/// модель класса Model
/// </summary>
public partial class Model : IDisposable
{
    /// <summary>
    /// создает сетку расчетных точек  и определяет их значения КЕО - случай, когда фасад потенциально освещен
    /// </summary>
    /// <param name="point">точка, определяющая центр полусферы - одна из точек всех расчетных точек, для которых определяется</param>
    /// <param name="r">радиус полусферы - ширина полусферы</param>
    /// <param name="ids">исходный список идентификаторов объектов, который будет дополнен</param>
    /// <param name="param">расчетная точка</param>
    /// <param name="face">фасад</param>
    /// <returns></returns>
    private List<ElementId> CreateCalcGridSkyModel(XYZ point, double r,
                                                    List<ElementId> ids, DataOfCalcPoint param, PlanarFace face, ref double cyvinor)
    {
        // Without FACES there is nothing to test against, so the caller's ids come back unchanged
        // and cyvinor keeps whatever value it had.
        if (FACES == null)
            return ids;

        // Reset here so that cyvinor holds only the sum over this call's cells and not a value
        // carried in from the caller.
        cyvinor = 0;


        // vert and hor are filled by getVertAndHorAngleOfSun from the panel's date and time. They
        // are used later as the sun's zenith and azimuth, both for the sky brightness and for each
        // cell's daylight factor.
        double vert, hor;
        // Any sky type above zero selects the brightness-painting path for every cell below. Zero
        // or less leaves sky at 0 and sends each cell through the shading test instead.
        var typeOfSky = ZenveRix.garroNexCYVINORForms.LightPanel.getTypeOfSKyMKO();
        var date = ZenveRix.garroNexCYVINORForms.LightPanel.getCalcDate();
        var time = ZenveRix.garroNexCYVINORForms.LightPanel.getCalcTime();
        getVertAndHorAngleOfSun(out vert, out hor, date, time);
        // Stays 0 unless a sky type is chosen; it is passed on to CalculateDaylightFactor for
        // every cell either way.
        double sky = 0;
        // Only here is SkyBrightnessParamsDictionary indexed by typeOfSky, so a type with no entry
        // in the dictionary would throw here rather than later.
        if (typeOfSky> 0)
        {
            //сначала определяем ее яркость в этой точке
            //есть коллекция шаблонов ясного и пасмурного неба
            var skyBrightnessParams = SkyBrightnessParamsDictionary[typeOfSky];
            // The horizontal sun angle is used as azimuth and the vertical one as zenith, matching
            // the argument order BrightnessOfSky expects.
            var azimuthSun = hor;
            var zenithSun = vert;

            // R_model is in meters and is converted to Revit internal units before it is used as
            // the sky radius.
            var RR = UnitUtils.ConvertToInternalUnits(
                                                    R_model, DisplayUnitType.DUT_METERS);
            // getSkyModel(2) supplies the sampling step for BrightnessOfSky; getSkyModel(3) below
            // supplies the transparency percentage.
            var skyStep = ZenveRix.garroNexCYVINORForms.LightPanel.getSkyModel(2);
            sky = BrightnessOfSky(point, skyStep, RR, zenithSun, azimuthSun, skyBrightnessParams);
        }

        // The panel's grid step is in meters; after conversion it is used only to build the NKEO
        // table.
        double step_grid = UnitUtils.ConvertToInternalUnits(ZenveRix.garroNexCYVINORForms.LightPanel.getStepGrid(), DisplayUnitType.DUT_METERS);
        // NKEO stays null unless the value type is 3. CalculateDaylightFactor is called only under
        // that same condition, so the null table never reaches it.
        Dictionary<Solid, Dictionary<PlanarFace, Dictionary<Cell, double>>> NKEO = null;
        //получим данные расчета Коэф дневного света, если взят соот расчет
        if (ZenveRix.garroNexCYVINORForms.LightPanel.getTypeOfValue() == 3)
            NKEO = createDictOfNKEO(FACES, step_grid);

        // p is the calculation point dropped to Z = 0. Every grid offset is added to p, so the
        // hemisphere is centered on the point's X and Y at zero elevation. p is taken before point
        // is shifted on the next line, so the shift does not move the grid.
        var p = new XYZ(point.X,
                        point.Y,
                        0);
        // Opening types 0 and 1 only shift the point off the face. Higher types instead remove
        // elements from ElementForIntersect: all Buildings when face is not in FACES, or the one
        // element paired with the face in FACES_ID.
        if (ZenveRix.garroNexCYVINORForms.LightPanel.getTypeOfSvetoproem() <= 1)
            point += 0.01 * face.FaceNormal; // 1 см по нормали к фасаду
                                             //если текущая грань - не фасад (w/o svetoproem), то параметры объекта занесем в список исключеиний для интересекции луча коэ дневного освещения, выходящего из расчетной точки
        else if (FACES.IndexOf(face) < 0)
        {
            // Each removed id is added back at the end of the method under the same opening-type
            // condition, so the exclusion lasts only for this point's cells.
            foreach (var id in Buildings)
                ElementForIntersect.Remove(id);
        }
        else
            ElementForIntersect.Remove(FACES_ID[FACES.IndexOf(face)]);

        //горизонтальное разбиение равно step
        int colCells = (int)Math.Ceiling(360.0 / step);
        //верт разбиение зависит от радиуса-ширины окна и равно step
        int rowCells = (int)Math.Ceiling(90 / step);
        // The percentage is divided by 100 and multiplies each palette alpha when a cell is
        // painted, so it scales every cell's transparency uniformly.
        double CoefPallete = ZenveRix.garroNexCYVINORForms.LightPanel.getSkyModel(3) / 100; // прозрачность для шкалы освещенности!!
        // Read once and reused as the per-cell switch: values above 1 add the opening and balcony,
        // loggia and visor tests to the shading check.
        int typeOfOst = ZenveRix.garroNexCYVINORForms.LightPanel.getTypeOfSvetoproem();

        //объекты для отображения цвета в соответствии с бавовой графики упоротой

        SortedDictionary<double, System.Windows.Media.Color> skyPallete = new SortedDictionary<double, System.Windows.Media.Color>();
        // The palette of SCALES[2] is copied into a SortedDictionary keyed by value, so
        // InterpolateColorFromDictionary sees the keys in ascending order. A repeated key would
        // make Add throw.
        foreach (var item in SCALES[2].getPallete())
        {
            // The color is rebuilt component by component as a System.Windows.Media.Color from the
            // palette entry's A, R, G and B.
            var skyColor = System.Windows.Media.Color.FromArgb
                                (item.Value.A, item.Value.R, item.Value.G, item.Value.B);
            skyPallete.Add(item.Key, skyColor);
        }


        //получаем коордианты узловых точек фасада, с предварительным смещением по нормали к фасаду
        double newstep = step;
        // Same meters-to-internal conversion as RR above. This radius sets the grid used for ray
        // targets and daylight factor outlines.
        var RR_model = UnitUtils.ConvertToInternalUnits(
                                                    R_model, DisplayUnitType.DUT_METERS);
        // pFacade gives the cell centers and outlines used for calculation, relative to the
        // origin; p is added to each point later.
        var pFacade = createCoordOfSemosphere(RR_model, newstep);





        //получаем коордианты узловых точек сферы перекрытия света с предварительным смещением по нормали к фасаду

        var pPereslennaya = createCoordOfSemosphere(r, step);
        XYZ facexyz = point + face.FaceNormal * -0.01;
        Plane semosphere = Plane.CreateByNormalAndOrigin(face.FaceNormal,
                                                            facexyz);
        // The two grids are read with the same indices, so different counts end the method here,
        // before any cell is drawn.
        if (pFacade.Count != pPereslennaya.Count)
            return ids;


        // An empty grid skips all drawing and goes straight to restoring ElementForIntersect.
        if (0 < pFacade.Count)
        {
            // coll counts the quadrilateral cells, which fill every row but the last. For example,
            // with step 10, colCells = 360/10 = 36, rowCells = 9 and coll = 8 * 36 = 288.
            int coll = (rowCells - 1) * colCells;
            // i runs from 1 and cell i - 1 is built from point i - 1 and its neighbors. The loop
            // stops at coll cells or at the end of the grid, whichever comes first.
            for (int i = 1; i - 1 < pFacade.Count && i - 1 < coll; ++i)
            {   //крайний левый сегмент
                //расчетные точки - определяющие 3D контур расчетной области
                //1. точки "пересчета" контура фалсадной полусферы 
                //2. точки определяющие контур сегмента полусферы перекрывающей поток света от аналитической поверхности
                //конец верт. линий
                XYZ Q, RS, R, SP, PP, PS, P, PR;
                // S indexes the point one row up from Q, at Q's column: i + colCells - 1 = (i - 1)
                // + colCells.
                int S;
                // The indices treat the points as rows of colCells each. The last cell of a row
                // wraps to that row's first point. With colCells 36 and i = 36: Q = 35, RS = 0, R
                // = 36 and SP = 71.
                if (i % colCells == 0)
                {
                    // In the wrap case the corners are taken in the order Q, RS, R, SP, the same
                    // order as the else branch, so the diagonals Q–R and RS–SP still cross inside
                    // the cell.
                    Q = pFacade[i - 1];                 //(1)
                    RS = pFacade[i - colCells];         //2
                    R = pFacade[i];                     //1
                    S = i + colCells - 1;               //горизонтальная конечная точка
                    SP = pFacade[S];                    //1
                    PP = pPereslennaya[i - 1];          //2
                    PS = pPereslennaya[i - colCells];   //2
                    P = pPereslennaya[i];               //1
                    PR = pPereslennaya[S];              //1
                }
                else
                {
                    // Ordinary cell: with i = 1 and colCells 36, Q = 0, RS = 1, R = 37 and SP =
                    // 36. These are the lower-left, lower-right, upper-right and upper-left
                    // corners of one quadrilateral.
                    Q = pFacade[i - 1];                 //(1)
                    RS = pFacade[i];                    //2
                    R = pFacade[i + colCells];          //1
                    S = i + colCells - 1;               //горизонтальная конечная точка
                    SP = pFacade[S];                    //1
                    PP = pPereslennaya[i - 1];          //2
                    PS = pPereslennaya[i];              //2
                    P = pPereslennaya[i + colCells];     //1
                    PR = pPereslennaya[S];              //1
                }


                // при этом получить в отдельный лист линий смещение ДЛЯ ЦВЕТА
                Line pod_plane_Q_R_1 = Line.CreateBound(p + Q, p + R);
                Line pod_plane_RS_PR = Line.CreateBound(p + RS, p + SP);
                IntersectionResultArray res_1 = new IntersectionResultArray();
                pod_plane_Q_R_1.Intersect(pod_plane_RS_PR, out res_1);
                XYZ temp = getIntersectionResult(res_1, 0);


                // The corners of the drawn cell are moved from grid-relative offsets to model
                // coordinates by adding p.
                XYZ tempPP = p + PP;
                XYZ tempP = p + P;
                XYZ tempPS = p + PS;
                XYZ tempPR = p + PR;


                //формируем контур для SolidBoundingBox по 4 точкам
                var bbox = new List<Curve>();
                // The four edges run PP → PS → P → PR → PP, a closed loop in the same corner order
                // as Q, RS, R, SP, so CreateSolidFromBoundingBox gets a continuous outline.
                bbox.Add(Line.CreateBound(tempPP, tempPS));
                bbox.Add(Line.CreateBound(tempPS, tempP));
                bbox.Add(Line.CreateBound(tempP, tempPR));
                bbox.Add(Line.CreateBound(tempPR, tempPP));


                //формируем контур для SolidBoundingBox по 4 ТОЧКАМ Q R S RS
                var bbox_temp = new List<Curve>();
                // This outline on the R_model grid goes only to CalculateDaylightFactor; the drawn
                // cell uses bbox.
                bbox_temp.Add(Line.CreateBound(p + Q, p + RS));
                bbox_temp.Add(Line.CreateBound(p + RS, p + R));
                bbox_temp.Add(Line.CreateBound(p + R, p + SP));
                bbox_temp.Add(Line.CreateBound(p + SP, p + Q));
                //если нужно проверить пересечение для расчетного луча, выходящего из расчетной точки, для определения стены - источника заклонения и определения в связи с этим КЕО
                if (ZenveRix.garroNexCYVINORForms.LightPanel.getTypeOfValue() == 3)
                {
                    // Each cell's factor is added into the ref result cyvinor, so after the loops
                    // it holds the sum over all quadrilateral and triangular cells.
                    double lit = CalculateDaylightFactor(point, face, temp, bbox_temp, FACES,
                                    typeOfSky, sky,
                                    vert, hor, NKEO);
                    cyvinor += lit;
                }

                // The sky branch paints every cell, shaded or not, by the brightness toward its
                // center; the obstacle tests in the else branch are skipped entirely.
                if (typeOfSky >0)
                {
                    //рисуется глубина неба
                    var lht = SkyBrightnessParamsDictionary[typeOfSky];
                    // Brightness is computed from the cell center temp, the calculation point and
                    // the sun angles, then mapped to a color from the sorted palette.
                    double skyLight = Module1.ComputeSkyBrightness(temp, point, vert, hor, lht);
                    var renderrow = Module1.InterpolateColorFromDictionary(skyLight, skyPallete);

                    // The drawn cell becomes a thin solid (0.001) built from the r-radius outline
                    // and stored as a Generic Model DirectShape.
                    Solid warped_box = CreateSolidFromBoundingBox(bbox, 0.001);
                    var geom = new List<GeometryObject>();
                    geom.Add(warped_box);
                    ElementId catid = new ElementId(BuiltInCategory.OST_GenericModel);
                    DirectShape ds = DirectShape.CreateElement(doc, catid);
                    ds.SetShape(geom);
                    // Every cell shape gets the same name, which marks it as a temporary display
                    // element.
                    ds.SetName("alviria_temp");
                    // Committing here writes the new shape, and starting again leaves a
                    // transaction open for the next cell and for the caller. Each painted cell is
                    // therefore committed separately.
                    transaction.Commit();
                    transaction.Start();

                    View actView = doc.ActiveView;
                    // Alpha is scaled by CoefPallete and truncated to int; R, G and B pass through
                    // unchanged to createColor.
                    var transparent = (int)(renderrow.A * CoefPallete);
                    var red = renderrow.R;
                    var green = renderrow.G;
                    var blue = renderrow.B;
                    var colorOverrideSettings = createColor(red, green, blue, transparent);
                    var id = ds.Id;
                    actView.SetElementOverrides(id, colorOverrideSettings);
                    // Only the painted cell shapes are appended to ids, which the method returns.
                    ids.Add(ds.Id);

                }
                else
                {
                    // ox, oy and oz start null and are filled only by calcCoordOfCalcPoint when
                    // the opening type is above 1; the later calls receive them as set there.
                    XYZ ox = null;
                    XYZ oy = null;
                    XYZ oz = null;
                    var rayPoint = point;
                    var isShaded = false;
                    // For opening types above 1 the ray starts from the point returned by
                    // calcCoordOfCalcPoint instead of the face point, and the ray must first pass
                    // the opening test.
                    if (typeOfOst > 1)
                    {
                        rayPoint = calcCoordOfCalcPoint(param, point, face,
                                                                             ref ox,
                                                                             ref oy,
                                                                             ref oz);

                        // A false result marks the cell shaded at once, and the balcony and
                        // obstacle tests below are skipped.
                        bool checkdist = isIntersectionWithSvetoproem(point, rayPoint, temp,
                                                                    ox,
                                                                    oy,
                                                                    oz,
                                                                    param);
                        if (!checkdist)
                            isShaded = true;
                    }
                    if (!isShaded)
                    {
                        Solid solidBalconeLoggiaVisor = null;
                        if (typeOfOst > 1)
                        {
                            Solid balconyLeftIntern = null;
                            Solid balconyRightIntern = null;
                            Solid loggiaIntern = null;
                            Solid visorIntern = null;
                            Solid horVisorLeftIntern = null;
                            Solid horVisorRightIntern = null;
                            // Fills up to six solids through ref arguments; each one left null
                            // means that element is absent for this opening type.
                            calcCoordOfBalconeLoggiaVisor(point, typeOfOst,
                                                          ox,
                                                          oy, oz, param,
                                                          ref balconyLeftIntern,
                                                          ref balconyRightIntern,
                                                          ref loggiaIntern,
                                                          ref visorIntern,
                                                          ref horVisorLeftIntern,
                                                          ref horVisorRightIntern);
                            // The list order fixes the positions read back below: 0 left balcony,
                            // 1 right balcony, 2 loggia, 3 visor, 4 left horizontal visor, 5 right
                            // horizontal visor.
                            var LIST = new List<Solid>();
                            LIST.Add(balconyLeftIntern);
                            LIST.Add(balconyRightIntern);
                            LIST.Add(loggiaIntern);
                            LIST.Add(visorIntern);
                            LIST.Add(horVisorLeftIntern);
                            LIST.Add(horVisorRightIntern);
                            var listDSLDesBalconeLoggia = new List<DirectShape>();
                            // A DirectShape is made for each non-null solid. A null entry is added
                            // for each missing solid, so the shape list stays aligned with the
                            // solid list by position.
                            foreach (var DSL in LIST)
                            {
                                if (DSL != null)
                                {
                                    var geom_temp = new List<GeometryObject>();
                                    geom_temp.Add(DSL);
                                    ElementId catid_temp = new ElementId(BuiltInCategory.OST_GenericModel);
                                    DirectShape ds_temp = DirectShape.CreateElement(doc, catid_temp);
                                    ds_temp.SetShape(geom_temp);
                                    listDSLDesBalconeLoggia.Add(ds_temp);
                                }
                                else listDSLDesBalconeLoggia.Add(null);
                            }
                            DirectShape dsBalconeLoggiaVisor = null;
                            var dsHVR = listDSLDesBalconeLoggia[5];
                            var dsHVL = listDSLDesBalconeLoggia[4];
                            var dsV = listDSLDesBalconeLoggia[3];
                            var dsL = listDSLDesBalconeLoggia[2];
                            var dsBR = listDSLDesBalconeLoggia[1];
                            var dsBL = listDSLDesBalconeLoggia[0];

                            var HVR = horVisorRightIntern;
                            var HVL = horVisorLeftIntern;
                            var V = visorIntern;
                            var L = loggiaIntern;
                            var BR = balconyRightIntern;
                            var BL = balconyLeftIntern;

                            var rblv = Line.CreateBound(rayPoint, temp);
                            // A non-null solid returned means the ray from rayPoint to the cell
                            // center hits one of these elements, and that alone marks the cell
                            // shaded.
                            solidBalconeLoggiaVisor = IntersectRayWithBalconeLoggiaVisor(rblv,
                                                                                BL,
                                                                                BR,
                                                                                L,
                                                                                V,
                                                                                HVL,
                                                                                HVR,
                                                                                dsBL,
                                                                                dsBR,
                                                                                dsL,
                                                                                dsV,
                                                                                dsHVL,
                                                                                dsHVR,
                                                                                ref dsBalconeLoggiaVisor);
                        }
                        //при пересечении с балкончиками-лоджиями-визорами ячейка затенена, иначе проверяем прочие препятствия и перекрытие
                        if (solidBalconeLoggiaVisor == null)
                        {
                            Solid intersection = null;
                            // With no balcony, loggia or visor hit, the cell is shaded if isX
                            // reports a crossing for the same ray, or if isIntersectWithFloor
                            // does.
                            var isCrossing = isX(Line.CreateBound(rayPoint, temp), point, ref intersection);
                            isShaded = isCrossing || isIntersectWithFloor(rayPoint, temp);
                        }
                        else
                            isShaded = true;
                    }
                    // Only shaded cells are drawn in this branch; a cell with a clear ray gets no
                    // shape and adds nothing to ids.
                    if (isShaded)
                    {
                        Solid warped_box = CreateSolidFromBoundingBox(bbox, 0.001);
                        var geom = new List<GeometryObject>();
                        geom.Add(warped_box);
                        ElementId catid = new ElementId(BuiltInCategory.OST_GenericModel);
                        DirectShape ds = DirectShape.CreateElement(doc, catid);
                        ds.SetShape(geom);
                        ds.SetName("alviria_temp");
                        transaction.Commit();
                        transaction.Start();
                        // Shaded cells all take one fixed color: the palette entry at 0 in
                        // SCALES[3], with its alpha scaled by CoefPallete as in the sky branch.
                        var tempcolorPallete = SCALES[3].getPallete()[0];

                        var red_temp = tempcolorPallete.R;
                        var green_temp = tempcolorPallete.G;
                        var blue_temp = tempcolorPallete.B;

                        View actView = doc.ActiveView;
                        var transparent = (int)(tempcolorPallete.A * CoefPallete);

                        var colorOverrideSettings = createColor(red_temp, green_temp,
                                                                blue_temp, transparent);
                        var id = ds.Id;
                        actView.SetElementOverrides(id, colorOverrideSettings);
                        ids.Add(ds.Id);

                    }
                }

            }

            // Points left after the quadrilateral rows are drawn as triangles. Each pair of
            // neighbors in the remaining ring is joined to the last grid point, which serves as
            // the shared apex.
            if (coll < pFacade.Count)
            {   //горизонттальные линии, которые нужно провести.
                //расчетные точки - определяющие 3D контур расчетной области
                //1. точки "пересчета" контура фалсадной полусферы 
                //2. точки определяющие контур сегмента полусферы перекрывающей поток света от аналитической поверхности
                //Q RP RS R - точное направления не важно
                //начальная точка
                //SC Q
                //RC RP RS R
                for (int j = coll; j < pFacade.Count - 1; ++j)
                {
                    // Both grids use the same indices here too: RP, R and RC from pFacade for
                    // calculation, and Q, SS and SC from pPereslennaya for the drawn triangle.
                    XYZ RC, RP, R;
                    XYZ Q, SS, SC;
                    //точка RC 
                    //начальная точка
                    //уже начали с нее движение вправо - а значит ее нужно брать сразу следующий. в моделе координат
                    // или начальная для первой полуокружности
                    if (j == pFacade.Count - 2)
                    {
                        RP = pFacade[j];
                        R = pFacade[coll];                 //(1)
                        RC = pFacade[pFacade.Count - 1];    //1

                        Q = pPereslennaya[j];
                        SS = pPereslennaya[coll];
                        SC = pPereslennaya[pFacade.Count - 1];
                    }
                    //КОНЕЧНАЯ ТОЧКА
                    else //остальные точки
                    {
                        // Ordinary pair: point j and its neighbor j + 1, both joined to the final
                        // point pFacade.Count - 1.
                        RP = pFacade[j];
                        R = pFacade[j + 1];                 //(1)
                        RC = pFacade[pFacade.Count - 1];    //1

                        Q = pPereslennaya[j];
                        SS = pPereslennaya[j + 1];
                        SC = pPereslennaya[pFacade.Count - 1];
                    }

                    // Triangle corners on the R_model grid, placed in model coordinates by adding
                    // p.
                    XYZ rp = p + RP;
                    XYZ rNext = p + R;
                    XYZ rc = p + RC;
                    // A triangle has no diagonals to intersect, so its target point is the
                    // centroid: the mean of the three corners' coordinates.
                    XYZ temp = new XYZ((rNext.X + rp.X + rc.X) / 3,
                                        (rNext.Y + rp.Y + rc.Y) / 3,
                                        (rNext.Z + rp.Z + rc.Z) / 3);
                    //формируем контур для SolidBoundingBox по 3 ТОЧКАМ Q SS SC
                    var bbox1 = new List<Curve>();
                    // The drawn triangle on the r grid goes Q → SS → SC → Q, a closed loop for
                    // CreateSolidFromBoundingBox.
                    bbox1.Add(Line.CreateBound(p + Q, p + SS));
                    bbox1.Add(Line.CreateBound(p + SS, p + SC));
                    bbox1.Add(Line.CreateBound(p + SC, p + Q));

                    //формируем контур для SolidBoundingBox по 3 точкам RP R RC
                    var bbox = new List<Curve>();
                    // The outline on the R_model grid goes only to CalculateDaylightFactor,
                    // matching bbox_temp in the quadrilateral loop.
                    bbox.Add(Line.CreateBound(rp, rNext));
                    bbox.Add(Line.CreateBound(rNext, rc));
                    bbox.Add(Line.CreateBound(rc, rp));


                    // Same accumulation into cyvinor as for quadrilateral cells, using the
                    // centroid as the cell target.
                    if (ZenveRix.garroNexCYVINORForms.LightPanel.getTypeOfValue() == 3)
                    {
                        double lit = CalculateDaylightFactor(point, face, temp, bbox, FACES,
                                typeOfSky, sky,
                                vert, hor, NKEO);
                        cyvinor += lit;
                    }
                    // Same brightness painting as the quadrilateral loop, except the solid is
                    // built from the triangle outline bbox1.
                    if (typeOfSky > 0)
                    {
                        var lht = SkyBrightnessParamsDictionary[typeOfSky];
                        double skyLight = Module1.ComputeSkyBrightness(temp, point, vert, hor, lht);
                        var renderrow = Module1.InterpolateColorFromDictionary(skyLight, skyPallete);

                        Solid warped_box = CreateSolidFromBoundingBox(bbox1, 0.001);
                        var geom = new List<GeometryObject>();
                        geom.Add(warped_box);
                        ElementId catid = new ElementId(BuiltInCategory.OST_GenericModel);
                        DirectShape ds = DirectShape.CreateElement(doc, catid);
                        ds.SetShape(geom);
                        ds.SetName("alviria_temp");
                        // As above, the shape is committed and the transaction reopened before the
                        // view override is set.
                        transaction.Commit();
                        transaction.Start();

                        View actView = doc.ActiveView;
                        var transparent = (int)(renderrow.A * CoefPallete);
                        var red = renderrow.R;
                        var green = renderrow.G;
                        var blue = renderrow.B;
                        var colorOverrideSettings = createColor(red, green, blue, transparent);
                        var id = ds.Id;
                        actView.SetElementOverrides(id, colorOverrideSettings);
                        ids.Add(ds.Id);
                    }
                    else
                    {
                        // From here the shading test repeats the quadrilateral loop's steps, with
                        // the centroid temp as the ray's end point.
                        XYZ ox = null;
                        XYZ oy = null;
                        XYZ oz = null;
                        var rayPoint = point;
                        var isShaded = false;
                        if (typeOfOst > 1)
                        {
                            rayPoint = calcCoordOfCalcPoint(param, point, face,
                                                                             ref ox,
                                                                             ref oy,
                                                                             ref oz);

                            // A false result shades the triangle without the later tests.
                            bool checkdist = isIntersectionWithSvetoproem(point, rayPoint, temp,
                                                                        ox,
                                                                        oy,
                                                                        oz,
                                                                        param);
                            if (!checkdist)
                                isShaded = true;
                        }
                        if (!isShaded)
                        {
                            Solid solidBalconeLoggiaVisor = null;
                            if (typeOfOst > 1)
                            {
                                Solid balconyLeftIntern = null;
                                Solid balconyRightIntern = null;
                                Solid loggiaIntern = null;
                                Solid visorIntern = null;
                                Solid horVisorLeftIntern = null;
                                Solid horVisorRightIntern = null;
                                // Same six optional solids, rebuilt for every triangle from the
                                // same point and opening parameters.
                                calcCoordOfBalconeLoggiaVisor(point, typeOfOst,
                                                              ox,
                                                              oy, oz, param,
                                                              ref balconyLeftIntern,
                                                              ref balconyRightIntern,
                                                              ref loggiaIntern,
                                                              ref visorIntern,
                                                              ref horVisorLeftIntern,
                                                              ref horVisorRightIntern);
                                var LIST = new List<Solid>();
                                LIST.Add(balconyLeftIntern);
                                LIST.Add(balconyRightIntern);
                                LIST.Add(loggiaIntern);
                                LIST.Add(visorIntern);
                                LIST.Add(horVisorLeftIntern);
                                LIST.Add(horVisorRightIntern);
                                var listDSLDesBalconeLoggia = new List<DirectShape>();
                                // Null placeholders keep the six shape positions aligned with the
                                // solids read back below.
                                foreach (var DSL in LIST)
                                {
                                    if (DSL != null)
                                    {
                                        var geom_temp = new List<GeometryObject>();
                                        geom_temp.Add(DSL);
                                        ElementId catid_temp = new ElementId(BuiltInCategory.OST_GenericModel);
                                        DirectShape ds_temp = DirectShape.CreateElement(doc, catid_temp);
                                        ds_temp.SetShape(geom_temp);
                                        listDSLDesBalconeLoggia.Add(ds_temp);
                                    }
                                    else listDSLDesBalconeLoggia.Add(null);
                                }
                                DirectShape dsBalconeLoggiaVisor = null;
                                var dsHVR = listDSLDesBalconeLoggia[5];
                                var dsHVL = listDSLDesBalconeLoggia[4];
                                var dsV = listDSLDesBalconeLoggia[3];
                                var dsL = listDSLDesBalconeLoggia[2];
                                var dsBR = listDSLDesBalconeLoggia[1];
                                var dsBL = listDSLDesBalconeLoggia[0];

                                var HVR = horVisorRightIntern;
                                var HVL = horVisorLeftIntern;
                                var V = visorIntern;
                                var L = loggiaIntern;
                                var BR = balconyRightIntern;
                                var BL = balconyLeftIntern;

                                var rblv = Line.CreateBound(rayPoint, temp);
                                // A hit on any of the six elements marks the triangle shaded.
                                solidBalconeLoggiaVisor = IntersectRayWithBalconeLoggiaVisor(rblv,
                                                                                    BL,
                                                                                    BR,
                                                                                    L,
                                                                                    V,
                                                                                    HVL,
                                                                                    HVR,
                                                                                    dsBL,
                                                                                    dsBR,
                                                                                    dsL,
                                                                                    dsV,
                                                                                    dsHVL,
                                                                                    dsHVR,
                                                                                    ref dsBalconeLoggiaVisor);
                            }
                            //при пересечении с балкончиками-лоджиями-визорами ячейка затенена, иначе проверяем прочие препятствия и перекрытие
                            if (solidBalconeLoggiaVisor == null)
                            {
                                Solid intersection = null;
                                // The fallback test is the same isX or isIntersectWithFloor check
                                // on the ray from rayPoint to the centroid.
                                var isCrossing = isX(Line.CreateBound(rayPoint, temp), point, ref intersection);
                                isShaded = isCrossing || isIntersectWithFloor(rayPoint, temp);
                            }
                            else
                                isShaded = true;
                        }
                        if (isShaded)
                        {
                            // Shaded triangles are drawn from bbox1 in the fixed SCALES[3] color;
                            // unshaded ones produce no shape.
                            Solid warped_box = CreateSolidFromBoundingBox(bbox1, 0.001);
                            var geom = new List<GeometryObject>();
                            geom.Add(warped_box);
                            ElementId catid = new ElementId(BuiltInCategory.OST_GenericModel);
                            DirectShape ds = DirectShape.CreateElement(doc, catid);
                            ds.SetShape(geom);
                            ds.SetName("alviria_temp");
                            transaction.Commit();
                            transaction.Start();
                            var tempcolorPallete = SCALES[3].getPallete()[0];

                            var red_temp = tempcolorPallete.R;
                            var green_temp = tempcolorPallete.G;
                            var blue_temp = tempcolorPallete.B;

                            View actView = doc.ActiveView;
                            var transparent = (int)(tempcolorPallete.A * CoefPallete);

                            var colorOverrideSettings = createColor(red_temp, green_temp,
                                                                    blue_temp, transparent);
                            var id = ds.Id;
                            actView.SetElementOverrides(id, colorOverrideSettings);
                            ids.Add(ds.Id);

                        }
                    }
                }// сделали столбик из ячеек
            }
        }

        // Mirrors the removal before the loops: for opening types above 1, all Buildings or the
        // one face element go back into ElementForIntersect, so later points see the full obstacle
        // set.
        if (ZenveRix.garroNexCYVINORForms.LightPanel.getTypeOfSvetoproem() > 1)
        {
            int ind = FACES.IndexOf(face);
            if (ind < 0)
                foreach (var id in Buildings)
                    ElementForIntersect.Add(id);
            else
                ElementForIntersect.Add(FACES_ID[ind]);
        }
        // GC.KeepAlive keeps this Model instance reachable until this point, so it cannot be
        // finalized while the method is still using it.
        GC.KeepAlive(this);
        // ids holds the ids the caller passed in plus one new id for each painted cell.
        return ids;
    }
}
