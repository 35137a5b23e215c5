/*
 * Stores the display settings of a turbine view (camera, lighting, animation, floor, colors,
 * legends) and per-object scene states, and writes them to or reads them from XML. The outer class
 * holds the scalar settings as public fields plus arrays of nested SceneObjectState objects, one
 * each for the shaft and for every hub, case, 2D stator, 2D rotor, blade and probe. Save(string)
 * builds a document and calls Save(XmlDocument, XmlNode), which writes one element per field and
 * then each object group, delegating each object to SceneObjectState.Save. Load(string) parses a
 * file and calls Load(XmlDocument, XmlNode), which matches elements by name and rebuilds the
 * arrays. The array fields must be set before Save, since it reads their lengths without a null
 * check.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

namespace ch.AlraBex.Xms.Client.Moniturbine
{
    /// <summary>
    /// Public fields let callers read and set every value directly; Save and Load are the only
    /// members that touch them as a whole. Dispose releases the shaft state.
    /// </summary>
    public class MoniturbineControlState : IDisposable
    {
        /// <summary>
        /// Interaction settings. Each scalar field is written under an element named exactly like
        /// the field, and Load matches on that same string, so renaming either side makes that
        /// value drop out of the round trip without an error.
        /// </summary>
        public int mouseMode;
        public float popUpGraphTime;
        public float mouseWheelZoomSpeed;
        public bool usePerspective;
        public bool caseSmoothing;

        /// <summary>
        /// Camera as eye point, focus point and up vector, plus field of view and near/far planes.
        /// Load assigns each component on its own, so a file missing one keeps that component's
        /// current value.
        /// </summary>
        public float cameraEyeX;
        public float cameraEyeY;
        public float cameraEyeZ;
        public float cameraFocusX;
        public float cameraFocusY;
        public float cameraFocusZ;
        public float cameraUpX;
        public float cameraUpY;
        public float cameraUpZ;
        public float cameraFov;
        public float cameraNear;
        public float cameraFar;
        public bool cameraPerspective;
        public float caseThickness;
        public float caseWidthRatio;

        /// <summary>
        /// Rendering and animation settings. The int fields animationType and colorMode are stored
        /// as plain numbers; nothing here checks their range.
        /// </summary>
        public bool shadowMaps;
        public float animationTime;
        public float animationFade;
        public float bladeExaggeration;
        public float caseExaggeration;
        public int animationType;
        public float lightPosX;
        public float lightPosY;
        public float lightPosZ;
        public float lightColorR;
        public float lightColorG;
        public float lightColorB;
        public float ambient;
        public float headlightColorR;
        public float headlightColorG;
        public float headlightColorB;
        public float floorPosition;
        public float floorOpacity;
        public float floorSize;
        public bool floorClip;
        public float probeScale;
        /// <summary>
        /// Byte color channels are read back with byte.Parse, so text outside 0 to 255 or with a
        /// decimal point throws during Load.
        /// </summary>
        public byte m_probeColorR;
        public byte m_probeColorG;
        public byte m_probeColorB;
        public byte m_defaultColorR;
        public byte m_defaultColorG;
        public byte m_defaultColorB;
        public byte m_alarmColorR;
        public byte m_alarmColorG;
        public byte m_alarmColorB;
        public byte m_warningColorR;
        public byte m_warningColorG;
        public byte m_warningColorB;
        public byte m_normalColorR;
        public byte m_normalColorG;
        public byte m_normalColorB;
        public byte m_nodataColorR;
        public byte m_nodataColorG;
        public byte m_nodataColorB;
        /// <summary>
        /// Background channels are floats, unlike the byte-valued colors above, so they are written
        /// and parsed as floating-point text.
        /// </summary>
        public float m_backgroundColorR;
        public float m_backgroundColorG;
        public float m_backgroundColorB;
        public bool bladeViewMode;
        public int colorMode;
        public bool showBladeColorLegend;
        public bool showCaseColorLegend;
        public float spinCenterX;
        public float spinCenterY;
        public float spinCenterZ;

        /// <summary>
        /// Created in the constructor and never reassigned; Load writes into this instance rather
        /// than replacing it, so callers holding a reference see loaded values.
        /// </summary>
        public readonly SceneObjectState shaftState;
        /// <summary>
        /// Unlike shaftState, this and the other arrays are replaced with new arrays and new
        /// objects whenever Load meets the matching group, so references taken before Load go
        /// stale.
        /// </summary>
        public SceneObjectState[] hubStates;
        /// <summary>
        /// Jagged by stage: the first index is the stage and each stage may hold a different number
        /// of blades. Save writes each stage's own count.
        /// </summary>
        public SceneObjectState[][] bladeStates;
        /// <summary>
        /// Same stage-then-item layout as bladeStates, with the count per stage saved separately.
        /// </summary>
        public SceneObjectState[][] probeStates;
        public SceneObjectState[] caseStates;
        public SceneObjectState[] stator2dStates;
        public SceneObjectState[] rotor2dStates;

        /// <summary>
        /// The shaft state is created once here; Load fills it in place.
        /// </summary>
        public MoniturbineControlState()
        {
            shaftState = new SceneObjectState();
        }

        // Add this method that converts a MoniturbineControlState to XML
        public void Save(XmlDocument xmlDoc, XmlNode root)
        {
            // One variable is reused for every scalar element; each iteration creates a fresh
            // element before appending, so earlier children are unaffected.
            XmlElement node;

            // Numbers are written with the parameterless ToString, which follows the current
            // culture, as does Parse in Load; a file is read back as written only when both run
            // under cultures with the same number format.
            node = xmlDoc.CreateElement("mouseMode");
            node.InnerText = mouseMode.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("popUpGraphTime");
            node.InnerText = popUpGraphTime.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("mouseWheelZoomSpeed");
            node.InnerText = mouseWheelZoomSpeed.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("usePerspective");
            // bool.ToString writes "True" or "False"; bool.Parse in Load accepts these in any
            // letter case.
            node.InnerText = usePerspective.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("caseSmoothing");
            node.InnerText = caseSmoothing.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("cameraEyeX");
            node.InnerText = cameraEyeX.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("cameraEyeY");
            node.InnerText = cameraEyeY.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("cameraEyeZ");
            node.InnerText = cameraEyeZ.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("cameraFocusX");
            node.InnerText = cameraFocusX.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("cameraFocusY");
            node.InnerText = cameraFocusY.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("cameraFocusZ");
            node.InnerText = cameraFocusZ.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("cameraUpX");
            node.InnerText = cameraUpX.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("cameraUpY");
            node.InnerText = cameraUpY.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("cameraUpZ");
            node.InnerText = cameraUpZ.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("cameraFov");
            node.InnerText = cameraFov.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("cameraNear");
            node.InnerText = cameraNear.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("cameraFar");
            node.InnerText = cameraFar.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("cameraPerspective");
            node.InnerText = cameraPerspective.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("caseThickness");
            node.InnerText = caseThickness.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("caseWidthRatio");
            node.InnerText = caseWidthRatio.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("shadowMaps");
            node.InnerText = shadowMaps.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("animationTime");
            node.InnerText = animationTime.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("animationFade");
            node.InnerText = animationFade.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("bladeExaggeration");
            node.InnerText = bladeExaggeration.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("caseExaggeration");
            node.InnerText = caseExaggeration.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("animationType");
            node.InnerText = animationType.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("lightPosX");
            node.InnerText = lightPosX.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("lightPosY");
            node.InnerText = lightPosY.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("lightPosZ");
            node.InnerText = lightPosZ.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("lightColorR");
            node.InnerText = lightColorR.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("lightColorG");
            node.InnerText = lightColorG.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("lightColorB");
            node.InnerText = lightColorB.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("ambient");
            node.InnerText = ambient.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("headlightColorR");
            node.InnerText = headlightColorR.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("headlightColorG");
            node.InnerText = headlightColorG.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("headlightColorB");
            node.InnerText = headlightColorB.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("floorPosition");
            node.InnerText = floorPosition.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("floorOpacity");
            node.InnerText = floorOpacity.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("floorSize");
            node.InnerText = floorSize.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("floorClip");
            node.InnerText = floorClip.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("probeScale");
            node.InnerText = probeScale.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("m_probeColorR");
            node.InnerText = m_probeColorR.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("m_probeColorG");
            node.InnerText = m_probeColorG.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("m_probeColorB");
            node.InnerText = m_probeColorB.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("m_defaultColorR");
            node.InnerText = m_defaultColorR.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("m_defaultColorG");
            node.InnerText = m_defaultColorG.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("m_defaultColorB");
            node.InnerText = m_defaultColorB.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("m_alarmColorR");
            node.InnerText = m_alarmColorR.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("m_alarmColorG");
            node.InnerText = m_alarmColorG.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("m_alarmColorB");
            node.InnerText = m_alarmColorB.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("m_warningColorR");
            node.InnerText = m_warningColorR.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("m_warningColorG");
            node.InnerText = m_warningColorG.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("m_warningColorB");
            node.InnerText = m_warningColorB.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("m_normalColorR");
            node.InnerText = m_normalColorR.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("m_normalColorG");
            node.InnerText = m_normalColorG.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("m_normalColorB");
            node.InnerText = m_normalColorB.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("m_nodataColorR");
            node.InnerText = m_nodataColorR.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("m_nodataColorG");
            node.InnerText = m_nodataColorG.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("m_nodataColorB");
            node.InnerText = m_nodataColorB.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("m_backgroundColorR");
            node.InnerText = m_backgroundColorR.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("m_backgroundColorG");
            node.InnerText = m_backgroundColorG.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("m_backgroundColorB");
            node.InnerText = m_backgroundColorB.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("bladeViewMode");
            node.InnerText = bladeViewMode.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("colorMode");
            node.InnerText = colorMode.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("showBladeColorLegend");
            node.InnerText = showBladeColorLegend.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("showCaseColorLegend");
            node.InnerText = showCaseColorLegend.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("spinCenterX");
            node.InnerText = spinCenterX.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("spinCenterY");
            node.InnerText = spinCenterY.ToString();
            root.AppendChild(node);
            node = xmlDoc.CreateElement("spinCenterZ");
            node.InnerText = spinCenterZ.ToString();
            root.AppendChild(node);

            // The ShaftState element is only a wrapper; SceneObjectState.Save appends its own
            // SceneObjectState element inside it, which Load reaches as the wrapper's first child.
            node = xmlDoc.CreateElement("ShaftState");
            shaftState.Save(xmlDoc, node);
            root.AppendChild(node);

            // Working variables shared by all group sections below.
            XmlElement group;
            XmlElement count;
            XmlElement item;

            // Each group is written as a count element first, then one item element per object,
            // each wrapping a SceneObjectState element. Load depends on this exact positional
            // layout: child 0 is the count and child i+1 is item i.
            group = xmlDoc.CreateElement("HubStates");
            count = xmlDoc.CreateElement("NumHubs");
            // Reading Length throws if the array is still null, so every array must be assigned
            // before Save is called.
            count.InnerText = hubStates.Length.ToString();
            group.AppendChild(count);
            for (int i = 0; i < hubStates.Length; i++)
            {
                item = xmlDoc.CreateElement("HubState");
                hubStates[i].Save(xmlDoc, item);
                group.AppendChild(item);
            }
            root.AppendChild(group);

            // Group order in the output does not matter to Load, which dispatches on element
            // names; only the order inside a group matters.
            group = xmlDoc.CreateElement("CaseStates");
            count = xmlDoc.CreateElement("NumCases");
            count.InnerText = caseStates.Length.ToString();
            group.AppendChild(count);
            for (int i = 0; i < caseStates.Length; i++)
            {
                item = xmlDoc.CreateElement("CaseState");
                caseStates[i].Save(xmlDoc, item);
                group.AppendChild(item);
            }
            root.AppendChild(group);

            group = xmlDoc.CreateElement("Stator2dStates");
            count = xmlDoc.CreateElement("NumStators");
            count.InnerText = stator2dStates.Length.ToString();
            group.AppendChild(count);
            for (int i = 0; i < stator2dStates.Length; i++)
            {
                item = xmlDoc.CreateElement("Stator2dState");
                stator2dStates[i].Save(xmlDoc, item);
                group.AppendChild(item);
            }
            root.AppendChild(group);

            group = xmlDoc.CreateElement("Rotor2dStates");
            count = xmlDoc.CreateElement("NumRotors");
            count.InnerText = rotor2dStates.Length.ToString();
            group.AppendChild(count);
            for (int i = 0; i < rotor2dStates.Length; i++)
            {
                item = xmlDoc.CreateElement("Rotor2dState");
                rotor2dStates[i].Save(xmlDoc, item);
                group.AppendChild(item);
            }
            root.AppendChild(group);

            // Two-level layout: after NumBladeStages comes one BladeStageState per stage, and each
            // of those starts with its own NumBlades count before its blade items. For two stages
            // of 3 and 5 blades the group holds 1 + 2 children and the stages hold 4 and 6.
            group = xmlDoc.CreateElement("BladeStates");
            count = xmlDoc.CreateElement("NumBladeStages");
            count.InnerText = bladeStates.Length.ToString();
            group.AppendChild(count);
            // A null inner array for any stage throws here when its Length is read.
            for (int stage = 0; stage < bladeStates.Length; stage++)
            {
                XmlElement stageNode = xmlDoc.CreateElement("BladeStageState");
                XmlElement stageCount = xmlDoc.CreateElement("NumBlades");
                stageCount.InnerText = bladeStates[stage].Length.ToString();
                stageNode.AppendChild(stageCount);
                for (int i = 0; i < bladeStates[stage].Length; i++)
                {
                    item = xmlDoc.CreateElement("BladeState");
                    bladeStates[stage][i].Save(xmlDoc, item);
                    stageNode.AppendChild(item);
                }
                group.AppendChild(stageNode);
            }
            root.AppendChild(group);

            // Mirrors the blade group exactly, with probe element names, so Load can share the
            // same nested reading pattern.
            group = xmlDoc.CreateElement("ProbeStates");
            count = xmlDoc.CreateElement("NumProbeStages");
            count.InnerText = probeStates.Length.ToString();
            group.AppendChild(count);
            for (int stage = 0; stage < probeStates.Length; stage++)
            {
                XmlElement stageNode = xmlDoc.CreateElement("ProbeStageState");
                XmlElement stageCount = xmlDoc.CreateElement("NumProbes");
                stageCount.InnerText = probeStates[stage].Length.ToString();
                stageNode.AppendChild(stageCount);
                for (int i = 0; i < probeStates[stage].Length; i++)
                {
                    item = xmlDoc.CreateElement("ProbeState");
                    probeStates[stage][i].Save(xmlDoc, item);
                    stageNode.AppendChild(item);
                }
                group.AppendChild(stageNode);
            }
            root.AppendChild(group);
        }

        /// <summary>
        /// Builds a fresh document whose root is MoniturbineControlState, fills it through the
        /// node-based Save, and writes it to the given path.
        /// </summary>
        public void Save(string fileName)
        {
            XmlDocument xmlDocument = new XmlDocument();
            // The root element name is not checked by Load, which accepts whatever root the file
            // has.
            xmlDocument.LoadXml("<MoniturbineControlState></MoniturbineControlState>");
            XmlElement documentElement = xmlDocument.DocumentElement;
            Save(xmlDocument, documentElement);
            // XmlDocument.Save creates or overwrites the file at fileName.
            xmlDocument.Save(fileName);
        }

        // Add this method that converts a XML (into a MoniturbineControlState)
        public void Load(XmlDocument xmlDoc, XmlNode root)
        {
            // Walks the root's direct children once and dispatches each by name, so elements can
            // appear in any order, unknown names are skipped, and absent fields keep their current
            // values.
            for (int index = 0; index < root.ChildNodes.Count; index++)
            {
                XmlNode childNode = root.ChildNodes[index];
                // Names are compared with case-sensitive string equality, matching the names Save
                // writes.
                if (childNode.Name == "mouseMode")
                {
                    // int.Parse throws on empty or non-numeric text, and the exception stops Load
                    // partway with earlier fields already assigned.
                    mouseMode = int.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "popUpGraphTime")
                {
                    popUpGraphTime = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "mouseWheelZoomSpeed")
                {
                    mouseWheelZoomSpeed = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "usePerspective")
                {
                    usePerspective = bool.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "caseSmoothing")
                {
                    caseSmoothing = bool.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "cameraEyeX")
                {
                    cameraEyeX = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "cameraEyeY")
                {
                    cameraEyeY = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "cameraEyeZ")
                {
                    cameraEyeZ = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "cameraFocusX")
                {
                    cameraFocusX = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "cameraFocusY")
                {
                    cameraFocusY = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "cameraFocusZ")
                {
                    cameraFocusZ = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "cameraUpX")
                {
                    cameraUpX = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "cameraUpY")
                {
                    cameraUpY = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "cameraUpZ")
                {
                    cameraUpZ = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "cameraFov")
                {
                    cameraFov = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "cameraNear")
                {
                    cameraNear = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "cameraFar")
                {
                    cameraFar = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "cameraPerspective")
                {
                    cameraPerspective = bool.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "caseThickness")
                {
                    caseThickness = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "caseWidthRatio")
                {
                    caseWidthRatio = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "shadowMaps")
                {
                    shadowMaps = bool.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "animationTime")
                {
                    animationTime = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "animationFade")
                {
                    animationFade = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "bladeExaggeration")
                {
                    bladeExaggeration = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "caseExaggeration")
                {
                    caseExaggeration = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "animationType")
                {
                    animationType = int.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "lightPosX")
                {
                    lightPosX = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "lightPosY")
                {
                    lightPosY = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "lightPosZ")
                {
                    lightPosZ = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "lightColorR")
                {
                    lightColorR = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "lightColorG")
                {
                    lightColorG = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "lightColorB")
                {
                    lightColorB = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "ambient")
                {
                    ambient = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "headlightColorR")
                {
                    headlightColorR = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "headlightColorG")
                {
                    headlightColorG = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "headlightColorB")
                {
                    headlightColorB = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "floorPosition")
                {
                    floorPosition = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "floorOpacity")
                {
                    floorOpacity = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "floorSize")
                {
                    floorSize = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "floorClip")
                {
                    floorClip = bool.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "probeScale")
                {
                    probeScale = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "m_probeColorR")
                {
                    // byte.Parse throws OverflowException for values above 255 or below 0.
                    m_probeColorR = byte.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "m_probeColorG")
                {
                    m_probeColorG = byte.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "m_probeColorB")
                {
                    m_probeColorB = byte.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "m_defaultColorR")
                {
                    m_defaultColorR = byte.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "m_defaultColorG")
                {
                    m_defaultColorG = byte.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "m_defaultColorB")
                {
                    m_defaultColorB = byte.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "m_alarmColorR")
                {
                    m_alarmColorR = byte.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "m_alarmColorG")
                {
                    m_alarmColorG = byte.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "m_alarmColorB")
                {
                    m_alarmColorB = byte.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "m_warningColorR")
                {
                    m_warningColorR = byte.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "m_warningColorG")
                {
                    m_warningColorG = byte.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "m_warningColorB")
                {
                    m_warningColorB = byte.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "m_normalColorR")
                {
                    m_normalColorR = byte.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "m_normalColorG")
                {
                    m_normalColorG = byte.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "m_normalColorB")
                {
                    m_normalColorB = byte.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "m_nodataColorR")
                {
                    m_nodataColorR = byte.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "m_nodataColorG")
                {
                    m_nodataColorG = byte.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "m_nodataColorB")
                {
                    m_nodataColorB = byte.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "m_backgroundColorR")
                {
                    m_backgroundColorR = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "m_backgroundColorG")
                {
                    m_backgroundColorG = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "m_backgroundColorB")
                {
                    m_backgroundColorB = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "bladeViewMode")
                {
                    bladeViewMode = bool.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "colorMode")
                {
                    colorMode = int.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "showBladeColorLegend")
                {
                    showBladeColorLegend = bool.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "showCaseColorLegend")
                {
                    showCaseColorLegend = bool.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "spinCenterX")
                {
                    spinCenterX = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "spinCenterY")
                {
                    spinCenterY = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "spinCenterZ")
                {
                    spinCenterZ = float.Parse(childNode.InnerText);
                }
                else if (childNode.Name == "ShaftState")
                {
                    // Loads into the existing shaft object; if the first child is not a
                    // SceneObjectState element, SceneObjectState.Load leaves the shaft unchanged.
                    shaftState.Load(childNode.ChildNodes[0]);
                }
                else if (childNode.Name == "HubStates")
                {
                    // Child 0 of each group holds the count written by Save. A negative count
                    // makes the array allocation below throw.
                    int numHubs = int.Parse(childNode.ChildNodes[0].InnerText);
                    // The previous array is dropped and replaced, even if it had the same length.
                    hubStates = new SceneObjectState[numHubs];
                    for (int i = 0; i < numHubs; i++)
                    {
                        // The + 1 skips the count element at index 0, so item i sits at position i
                        // + 1. Any extra node such as an XML comment inside the group shifts these
                        // positions.
                        XmlNode stateNode = childNode.ChildNodes[i + 1];
                        hubStates[i] = new SceneObjectState();
                        // Each item element wraps one SceneObjectState element, passed on as its
                        // first child; the item element's own name is never checked.
                        hubStates[i].Load(stateNode.ChildNodes[0]);
                    }
                }
                else if (childNode.Name == "CaseStates")
                {
                    int numCases = int.Parse(childNode.ChildNodes[0].InnerText);
                    caseStates = new SceneObjectState[numCases];
                    for (int i = 0; i < numCases; i++)
                    {
                        XmlNode stateNode = childNode.ChildNodes[i + 1];
                        caseStates[i] = new SceneObjectState();
                        caseStates[i].Load(stateNode.ChildNodes[0]);
                    }
                }
                else if (childNode.Name == "Stator2dStates")
                {
                    int numStators = int.Parse(childNode.ChildNodes[0].InnerText);
                    stator2dStates = new SceneObjectState[numStators];
                    for (int i = 0; i < numStators; i++)
                    {
                        XmlNode stateNode = childNode.ChildNodes[i + 1];
                        stator2dStates[i] = new SceneObjectState();
                        stator2dStates[i].Load(stateNode.ChildNodes[0]);
                    }
                }
                else if (childNode.Name == "Rotor2dStates")
                {
                    int numRotors = int.Parse(childNode.ChildNodes[0].InnerText);
                    rotor2dStates = new SceneObjectState[numRotors];
                    for (int i = 0; i < numRotors; i++)
                    {
                        XmlNode stateNode = childNode.ChildNodes[i + 1];
                        rotor2dStates[i] = new SceneObjectState();
                        rotor2dStates[i].Load(stateNode.ChildNodes[0]);
                    }
                }
                else if (childNode.Name == "BladeStates")
                {
                    // Reads the two-level blade layout: stage count at child 0, then one stage
                    // element per stage, each with its own blade count at child 0 followed by the
                    // blades.
                    int numStages = int.Parse(childNode.ChildNodes[0].InnerText);
                    bladeStates = new SceneObjectState[numStages][];
                    for (int stage = 0; stage < numStages; stage++)
                    {
                        // Same +1 offset as for the flat groups, here skipping NumBladeStages.
                        XmlNode stageNode = childNode.ChildNodes[stage + 1];
                        // Each stage is sized from its own count, so stages can differ in length
                        // as they did when saved.
                        int numBlades = int.Parse(stageNode.ChildNodes[0].InnerText);
                        bladeStates[stage] = new SceneObjectState[numBlades];
                        for (int i = 0; i < numBlades; i++)
                        {
                            XmlNode stateNode = stageNode.ChildNodes[i + 1];
                            bladeStates[stage][i] = new SceneObjectState();
                            bladeStates[stage][i].Load(stateNode.ChildNodes[0]);
                        }
                    }
                }
                else if (childNode.Name == "ProbeStates")
                {
                    // Identical nested reading for probes, with the stage count at child 0 and a
                    // per-stage probe count inside each stage element.
                    int numStages = int.Parse(childNode.ChildNodes[0].InnerText);
                    probeStates = new SceneObjectState[numStages][];
                    for (int stage = 0; stage < numStages; stage++)
                    {
                        XmlNode stageNode = childNode.ChildNodes[stage + 1];
                        int numProbes = int.Parse(stageNode.ChildNodes[0].InnerText);
                        probeStates[stage] = new SceneObjectState[numProbes];
                        for (int i = 0; i < numProbes; i++)
                        {
                            XmlNode stateNode = stageNode.ChildNodes[i + 1];
                            probeStates[stage][i] = new SceneObjectState();
                            probeStates[stage][i].Load(stateNode.ChildNodes[0]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses the file into a new document and hands its root element to the node-based Load.
        /// </summary>
        public void Load(string fileName)
        {
            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, the parser does not fetch external resources such as referenced
            // DTDs or entities while loading.
            xmlDocument.XmlResolver = null;
            // The using block closes the file as soon as parsing finishes, before any field is
            // changed.
            using (StreamReader reader = new StreamReader(fileName))
            {
                xmlDocument.Load(reader);
            }
            XmlElement documentElement = xmlDocument.DocumentElement;
            Load(xmlDocument, documentElement);
        }

        /// <summary>
        /// Has no body; Dispose still calls it before releasing the shaft state.
        /// </summary>
        public void ReleaseManagedState()
        {
        }

        /// <summary>
        /// Standard dispose pattern: work happens only when disposing is true. MarshalAs U1 affects
        /// only calls that go through interop marshaling, passing the flag as one byte.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // The finally block makes sure the shaft state is disposed even if
                // ReleaseManagedState throws.
                try
                {
                    ReleaseManagedState();
                }
                finally
                {
                    shaftState.Dispose();
                }
            }
        }

        /// <summary>
        /// Public entry point of the dispose pattern; it runs the disposing path.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime not to run a finalizer for this object, since cleanup has already
            // happened.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Holds one scene object's state: a 16-value transform, a 4-byte color and a visibility
        /// flag. Values move in through the pointer setters or Load and out through the pointer
        /// getters or Save.
        /// </summary>
        public class SceneObjectState : IDisposable
        {
            /// <summary>
            /// Allocated at 16 entries in the constructor and never resized; the pointer copies and
            /// Save/Load all index it as 0 to 15.
            /// </summary>
            private float[] transform;

            /// <summary>
            /// Four bytes, always allocated by the constructor, copied in and out four bytes at a
            /// time.
            /// </summary>
            private byte[] color;
            /// <summary>
            /// Defaults to false, so a new object is hidden until set or loaded.
            /// </summary>
            private bool visible;

            /// <summary>
            /// Both buffers start zeroed, giving an all-zero transform and color until something is
            /// set or loaded.
            /// </summary>
            public SceneObjectState()
            {
                transform = new float[16];
                color = new byte[4];
            }

            private void ReleaseManagedState()
            {
            }

            // Add this method to set a state to what it currently already is
            public unsafe void SetTransform(float* transf)
            {
                // Copies 16 floats from the pointer into the array. The caller must pass at least
                // 16 readable floats; the pointer is not checked.
                for (int row = 0; row < 4; row++)
                {
                    for (int column = 0; column < 4; column++)
                    {
                        // Flat row-major index: row 2, column 3 gives 2 * 4 + 3 = 11, so the two
                        // loops cover 0 to 15 in order.
                        transform[row * 4 + column] = transf[row * 4 + column];
                    }
                }
            }

            // Add this method to get back the current state as a transformation matrix
            public unsafe void GetTransform(float* transf)
            {
                // Copies the 16 stored floats out to the pointer, which must have room for 16
                // floats.
                for (int row = 0; row < 4; row++)
                {
                    for (int column = 0; column < 4; column++)
                    {
                        transf[row * 4 + column] = transform[row * 4 + column];
                    }
                }
            }

            // Add this method to set a color to what it currently already is
            public unsafe void SetColor(byte* col)
            {
                // Reads exactly four bytes from the pointer; the caller must supply at least that
                // many.
                for (int i = 0; i < 4; i++)
                {
                    color[i] = col[i];
                }
            }

            // Add this method to get back the current color state
            public unsafe void GetColor(byte* col)
            {
                // Writes exactly four bytes to the pointer, which must point to writable space for
                // four.
                for (int i = 0; i < 4; i++)
                {
                    col[i] = color[i];
                }
            }

            // Add this method to check visibility state
            [return: MarshalAs(UnmanagedType.U1)]
            public bool GetVisible()
            {
                // The return value is marshaled as a single byte when called through interop.
                return visible;
            }

            // Add this method to set a visibility state back to what it currently is
            public void SetVisible([MarshalAs(UnmanagedType.U1)] bool vis)
            {
                // Stores the flag directly with no side effects; it shows up in output only at the
                // next Save.
                visible = vis;
            }

            /// <summary>
            /// Appends one SceneObjectState element to parent, holding Transform, Color and Visible
            /// children. Callers wrap it in their own item element, which is why the outer Load
            /// reads ChildNodes[0].
            /// </summary>
            public void Save(XmlDocument xmlDoc, XmlNode parent)
            {
                XmlElement node = xmlDoc.CreateElement("SceneObjectState");

                XmlElement transformNode = xmlDoc.CreateElement("Transform");
                // Each transform value gets its own TransformValue element in index order, which
                // Load reads back by position.
                for (int i = 0; i < 16; i++)
                {
                    XmlElement valueNode = xmlDoc.CreateElement("TransformValue");
                    valueNode.InnerText = transform[i].ToString();
                    transformNode.AppendChild(valueNode);
                }
                node.AppendChild(transformNode);

                XmlElement colorNode = xmlDoc.CreateElement("Color");
                // Bytes are written as whole numbers 0 to 255, one ColorValue element per channel.
                for (int i = 0; i < 4; i++)
                {
                    XmlElement valueNode = xmlDoc.CreateElement("ColorValue");
                    valueNode.InnerText = color[i].ToString();
                    colorNode.AppendChild(valueNode);
                }
                node.AppendChild(colorNode);

                XmlElement visibleNode = xmlDoc.CreateElement("Visible");
                visibleNode.InnerText = visible.ToString();
                node.AppendChild(visibleNode);
                // The element is fully built before it is attached to parent.
                parent.AppendChild(node);
            }

            /// <summary>
            /// Expects the SceneObjectState element itself and fills the existing buffers in place;
            /// children may come in any order and missing ones keep their current values.
            /// </summary>
            public void Load(XmlNode node)
            {
                // A node with any other name is ignored, so passing the wrong level of the tree
                // changes nothing and raises no error.
                if (node.Name == "SceneObjectState")
                {
                    for (int index = 0; index < node.ChildNodes.Count; index++)
                    {
                        XmlNode childNode = node.ChildNodes[index];
                        if (childNode.Name == "Transform")
                        {
                            for (int i = 0; i < 16; i++)
                            {
                                // Reads by position. A Transform with fewer than 16 children fails
                                // partway, with the earlier entries already overwritten; extra
                                // children are ignored.
                                transform[i] = float.Parse(childNode.ChildNodes[i].InnerText);
                            }
                        }
                        else if (childNode.Name == "Color")
                        {
                            for (int i = 0; i < 4; i++)
                            {
                                // The text is parsed as a float, truncated to an unsigned integer
                                // and masked to its low 8 bits. For example, "200" gives 200,
                                // "12.7" gives 12, and "300" gives 300 & 255 = 44.
                                color[i] = (byte)((uint)float.Parse(childNode.ChildNodes[i].InnerText) & 255u);
                            }
                        }
                        else if (childNode.Name == "Visible")
                        {
                            // bool.Parse throws on anything other than true or false in any letter
                            // case.
                            visible = bool.Parse(childNode.InnerText);
                        }
                    }
                }
            }

            /// <summary>
            /// Calls the empty ReleaseManagedState only when disposing; there is nothing else to
            /// free.
            /// </summary>
            protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
            {
                if (disposing)
                {
                    ReleaseManagedState();
                }
            }

            /// <summary>
            /// Public dispose entry, called by the outer class's Dispose for the shaft state.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                // Skips finalization for this object once Dispose has run.
                GC.SuppressFinalize(this);
            }
        }
    }
}
