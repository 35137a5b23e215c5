/*
 * Holds a view mode, two groups of float settings (focus, eye and up coordinates, field of view,
 * far and near planes, once plain and once with the Multistage prefix) and optional per-stage
 * flags, and copies them to and from XML. Save(string) builds a document whose root is
 * MoniturbineConfiguration and hands it to Save(XmlDocument, XmlNode), which appends one child
 * element per value. Load(string) parses a file and hands its document element to
 * Load(XmlDocument, XmlNode), which matches children by element name. The element names Save
 * writes are the names Load looks for, so the two must change together.
 */
using System;
using System.Xml;
using System.IO;

namespace ch.AlraBex.Xms.Client.Moniturbine
{
    /// <summary>
    /// This class represents the list of moniturbine configuration parameters (Camera position, focus etc..)
    /// </summary>
    public class MoniturbineConfiguration
    {
        /// <summary>
        /// Every numeric value starts at zero and SelectedStages is left null, so a new object
        /// saves no StageInfos element until stages are assigned.
        /// </summary>
        public MoniturbineConfiguration() 
        {
            ViewMode = 0;
            FocusX = 0F;
            FocusY = 0F;
            FocusZ = 0F;
            EyeX = 0F;
            EyeY = 0F;
            EyeZ = 0F;
            UpX = 0F;
            UpY = 0F;
            UpZ = 0F;
            Fov = 0F;
            FarPlane = 0F;
            NearPlane = 0F;
            MultistageFocusX = 0F;
            MultistageFocusY = 0F;
            MultistageFocusZ = 0F;
            MultistageEyeX = 0F;
            MultistageEyeY = 0F;
            MultistageEyeZ = 0F;
            MultistageUpX = 0F;
            MultistageUpY = 0F;
            MultistageUpZ = 0F;
            MultistageFov = 0F;
            MultistageFarPlane = 0F;
            MultistageNearPlane = 0F;
        }

        /// <summary>
        /// Appends the values as children of root in a fixed order, each element's text being the
        /// value's ToString output; this ToString and the Parse calls in Load both use the current
        /// culture's number format. The elements are created through xmlDoc, so root must belong to
        /// that same document or AppendChild throws. Nothing is removed from root first, so saving
        /// twice into one node leaves two copies of each element, and Load then keeps the later
        /// one.
        /// </summary>
        public void Save(XmlDocument xmlDoc, System.Xml.XmlNode root)
        {
            XmlElement modeElement = xmlDoc.CreateElement("ViewMode");
            modeElement.InnerText = ViewMode.ToString();
            root.AppendChild(modeElement);

            XmlElement focusxElement = xmlDoc.CreateElement("FocusX");
            focusxElement.InnerText = FocusX.ToString();
            root.AppendChild(focusxElement);

            XmlElement focusyElement = xmlDoc.CreateElement("FocusY");
            focusyElement.InnerText = FocusY.ToString();
            root.AppendChild(focusyElement);

            XmlElement focuszElement = xmlDoc.CreateElement("FocusZ");
            focuszElement.InnerText = FocusZ.ToString();
            root.AppendChild(focuszElement);

            XmlElement EyexElement = xmlDoc.CreateElement("EyeX");
            EyexElement.InnerText = EyeX.ToString();
            root.AppendChild(EyexElement);

            XmlElement EyeyElement = xmlDoc.CreateElement("EyeY");
            EyeyElement.InnerText = EyeY.ToString();
            root.AppendChild(EyeyElement);

            XmlElement EyezElement = xmlDoc.CreateElement("EyeZ");
            EyezElement.InnerText = EyeZ.ToString();
            root.AppendChild(EyezElement);

            XmlElement UpxElement = xmlDoc.CreateElement("UpX");
            UpxElement.InnerText = UpX.ToString();
            root.AppendChild(UpxElement);

            XmlElement UpyElement = xmlDoc.CreateElement("UpY");
            UpyElement.InnerText = UpY.ToString();
            root.AppendChild(UpyElement);

            XmlElement UpzElement = xmlDoc.CreateElement("UpZ");
            UpzElement.InnerText = UpZ.ToString();
            root.AppendChild(UpzElement);

            XmlElement FovElement = xmlDoc.CreateElement("Fov");
            FovElement.InnerText = Fov.ToString();
            root.AppendChild(FovElement);

            XmlElement FarPlaneElement = xmlDoc.CreateElement("FarPlane");
            FarPlaneElement.InnerText = FarPlane.ToString();
            root.AppendChild(FarPlaneElement);

            XmlElement NearPlaneElement = xmlDoc.CreateElement("NearPlane");
            NearPlaneElement.InnerText = NearPlane.ToString();
            root.AppendChild(NearPlaneElement);


            // The Multistage group follows the same pattern and order as the plain group, with the
            // prefix added to each element name.
            XmlElement MSFocusxElement = xmlDoc.CreateElement("MultistageFocusX");
            MSFocusxElement.InnerText = MultistageFocusX.ToString();
            root.AppendChild(MSFocusxElement);

            XmlElement MSFocusyElement = xmlDoc.CreateElement("MultistageFocusY");
            MSFocusyElement.InnerText = MultistageFocusY.ToString();
            root.AppendChild(MSFocusyElement);

            XmlElement MSFocuszElement = xmlDoc.CreateElement("MultistageFocusZ");
            MSFocuszElement.InnerText = MultistageFocusZ.ToString();
            root.AppendChild(MSFocuszElement);

            XmlElement MSEyexElement = xmlDoc.CreateElement("MultistageEyeX");
            MSEyexElement.InnerText = MultistageEyeX.ToString();
            root.AppendChild(MSEyexElement);

            XmlElement MSEyeyElement = xmlDoc.CreateElement("MultistageEyeY");
            MSEyeyElement.InnerText = MultistageEyeY.ToString();
            root.AppendChild(MSEyeyElement);

            XmlElement MSEyezElement = xmlDoc.CreateElement("MultistageEyeZ");
            MSEyezElement.InnerText = MultistageEyeZ.ToString();
            root.AppendChild(MSEyezElement);

            XmlElement MSUpxElement = xmlDoc.CreateElement("MultistageUpX");
            MSUpxElement.InnerText = MultistageUpX.ToString();
            root.AppendChild(MSUpxElement);

            XmlElement MSUpyElement = xmlDoc.CreateElement("MultistageUpY");
            MSUpyElement.InnerText = MultistageUpY.ToString();
            root.AppendChild(MSUpyElement);

            XmlElement MSUpzElement = xmlDoc.CreateElement("MultistageUpZ");
            MSUpzElement.InnerText = MultistageUpZ.ToString();
            root.AppendChild(MSUpzElement);

            XmlElement MSFovElement = xmlDoc.CreateElement("MultistageFov");
            MSFovElement.InnerText = MultistageFov.ToString();
            root.AppendChild(MSFovElement);

            XmlElement MSFarPlaneElement = xmlDoc.CreateElement("MultistageFarPlane");
            MSFarPlaneElement.InnerText = MultistageFarPlane.ToString();
            root.AppendChild(MSFarPlaneElement);

            XmlElement MSNearPlaneElement = xmlDoc.CreateElement("MultistageNearPlane");
            MSNearPlaneElement.InnerText = MultistageNearPlane.ToString();
            root.AppendChild(MSNearPlaneElement);

            // A null or empty SelectedStages writes no StageInfos element at all, and on Load that
            // leaves SelectedStages as it was rather than making it empty. For two stages the
            // output is one StageInfos holding two StageInfo elements, each with InBladeMode then
            // ShowLabel.
            UInt32 stageCount = SelectedStages != null ? (UInt32)SelectedStages.Length : 0;   
            if (stageCount > 0)
            {
                XmlElement stagesElement = xmlDoc.CreateElement("StageInfos");
                // Stages are written in array order and Load rebuilds the array in the same order
                // from the StageInfo children, so index i here becomes index c on load.
                for (UInt32 i = 0; i < stageCount; i++)
                {
                    XmlElement stageElement = xmlDoc.CreateElement("StageInfo");
                    
                    XmlElement BladeModeElement = xmlDoc.CreateElement("InBladeMode");
                    // The stored number is written as it is, but Load turns any nonzero text back
                    // into 1, so a stored 5 comes back as 1.
                    BladeModeElement.InnerText = SelectedStages[i].InBladeMode.ToString();
                    stageElement.AppendChild(BladeModeElement);

                    XmlElement showLabelElement = xmlDoc.CreateElement("ShowLabel");
                    showLabelElement.InnerText = SelectedStages[i].show_label.ToString();
                    stageElement.AppendChild(showLabelElement);

                    stagesElement.AppendChild(stageElement);
                }
                root.AppendChild(stagesElement);
            }
        }

        /// <summary>
        /// Builds a fresh document with a MoniturbineConfiguration root, fills it through the node
        /// overload and writes it to fileName, replacing any file already there.
        /// </summary>
        public void Save(string fileName)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // Create the root element
            xmlDoc.LoadXml("<MoniturbineConfiguration></MoniturbineConfiguration>");
            XmlElement root = xmlDoc.DocumentElement;

            this.Save(xmlDoc, root);

            xmlDoc.Save(fileName);
        }

        /// <summary>
        /// Walks the direct children of root and sets the member whose name matches the element
        /// name exactly, case included. Elements with other names are skipped, and any value with
        /// no element keeps what it had before the call, so a file lacking MultistageFov leaves
        /// MultistageFov unchanged. Text that int.Parse or float.Parse cannot read throws, which
        /// stops the walk with earlier values already set and later ones untouched.
        /// </summary>
        public void Load(XmlDocument xmlDoc, System.Xml.XmlNode root)
        {
            for (int i = 0; i < root.ChildNodes.Count; i++)
            {
                System.Xml.XmlNode nd = root.ChildNodes[i];
                if (nd.Name == "ViewMode")
                    this.ViewMode = int.Parse(nd.InnerText);

                if (nd.Name == "FocusX")
                    this.FocusX = float.Parse(nd.InnerText);

                if (nd.Name == "FocusY")
                    this.FocusY = float.Parse(nd.InnerText);

                if (nd.Name == "FocusZ")
                    this.FocusZ = float.Parse(nd.InnerText);

                if (nd.Name == "EyeX")
                    this.EyeX = float.Parse(nd.InnerText);

                if (nd.Name == "EyeY")
                    this.EyeY = float.Parse(nd.InnerText);

                if (nd.Name == "EyeZ")
                    this.EyeZ = float.Parse(nd.InnerText);

                if (nd.Name == "UpX")
                    this.UpX = float.Parse(nd.InnerText);

                if (nd.Name == "UpY")
                    this.UpY = float.Parse(nd.InnerText);

                if (nd.Name == "UpZ")
                    this.UpZ = float.Parse(nd.InnerText);

                if (nd.Name == "Fov")
                    this.Fov = float.Parse(nd.InnerText);

                if (nd.Name == "FarPlane")
                    this.FarPlane = float.Parse(nd.InnerText);

                if (nd.Name == "NearPlane")
                    this.NearPlane = float.Parse(nd.InnerText);


                if (nd.Name == "MultistageFocusX")
                    this.MultistageFocusX = float.Parse(nd.InnerText);

                if (nd.Name == "MultistageFocusY")
                    this.MultistageFocusY = float.Parse(nd.InnerText);

                if (nd.Name == "MultistageFocusZ")
                    this.MultistageFocusZ = float.Parse(nd.InnerText);

                if (nd.Name == "MultistageEyeX")
                    this.MultistageEyeX = float.Parse(nd.InnerText);

                if (nd.Name == "MultistageEyeY")
                    this.MultistageEyeY = float.Parse(nd.InnerText);

                if (nd.Name == "MultistageEyeZ")
                    this.MultistageEyeZ = float.Parse(nd.InnerText);

                if (nd.Name == "MultistageUpX")
                    this.MultistageUpX = float.Parse(nd.InnerText);

                if (nd.Name == "MultistageUpY")
                    this.MultistageUpY = float.Parse(nd.InnerText);

                if (nd.Name == "MultistageUpZ")
                    this.MultistageUpZ = float.Parse(nd.InnerText);

                if (nd.Name == "MultistageFov")
                    this.MultistageFov = float.Parse(nd.InnerText);

                if (nd.Name == "MultistageFarPlane")
                    this.MultistageFarPlane = float.Parse(nd.InnerText);

                if (nd.Name == "MultistageNearPlane")
                    this.MultistageNearPlane = float.Parse(nd.InnerText);

                // A StageInfos element replaces SelectedStages with a new array sized to its child
                // node count, one entry per child whatever that child's name; an empty StageInfos
                // gives an array of length zero.
                if (nd.Name == "StageInfos")
                {
                    Int32 stageCount = nd.ChildNodes.Count;
                    this.SelectedStages = new StageConfigInfo[stageCount];
                    for (int c = 0; c < stageCount; c++)
                    {
                        System.Xml.XmlNode stageNode = nd.ChildNodes[c];
                        // Each stage starts from a fresh StageConfigInfo, so a parameter missing
                        // from its StageInfo keeps whatever a new StageConfigInfo holds.
                        StageConfigInfo stageConfInfo = new StageConfigInfo();

                        Int32 parameterCount = stageNode.ChildNodes.Count;
                        for (int p = 0; p < parameterCount; p++)
                        {
                            System.Xml.XmlNode parameterNode = stageNode.ChildNodes[p];
                            if (parameterNode.Name == "InBladeMode")
                            {
                                int modeIsSet = Int32.Parse(parameterNode.InnerText);
                                // Any nonzero number becomes 1 and zero stays 0, so the loaded
                                // value is always 0 or 1; text such as True is not a number and
                                // Int32.Parse throws.
                                stageConfInfo.InBladeMode = modeIsSet != 0 ? 1 : 0;
                            }
                            else if (parameterNode.Name == "ShowLabel")
                            {
                                int boolVal = Int32.Parse(parameterNode.InnerText);
                                stageConfInfo.show_label = boolVal != 0 ? 1 : 0;
                            }
                        }

                        this.SelectedStages[c] = stageConfInfo;
                    }
                }
            }
        }

        /// <summary>
        /// Reads fileName and passes its document element to the node overload; a missing file
        /// throws from the StreamReader constructor. With XmlResolver set to null the document does
        /// not fetch external resources such as a referenced DTD while loading. The using block
        /// closes the reader before the values are read, since the whole document is then in
        /// memory.
        /// </summary>
        public void Load(string fileName)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            using (StreamReader reader = new StreamReader(fileName))
            {
                xmlDoc.Load(reader);
            }
            // XmlDocument.Load throws when the file has no root element, so root is not null here.
            XmlElement root = xmlDoc.DocumentElement;
            this.Load(xmlDoc, root);
        }

        /// <summary>
        /// ViewMode is the only integer value; it is read with int.Parse, so text such as 1.5
        /// throws.
        /// </summary>
        public Int32 ViewMode;
        public float FocusX;
        public float FocusY;
        public float FocusZ;
        public float EyeX;
        public float EyeY;
        public float EyeZ;
        public float UpX;
        public float UpY;
        public float UpZ;
        public float Fov;
        public float FarPlane;
        public float NearPlane;
        /// <summary>
        /// The Multistage values mirror the plain ones one for one and are saved and loaded under
        /// the same names with the Multistage prefix.
        /// </summary>
        public float MultistageFocusX;
        public float MultistageFocusY;
        public float MultistageFocusZ;
        public float MultistageEyeX;
        public float MultistageEyeY;
        public float MultistageEyeZ;
        public float MultistageUpX;
        public float MultistageUpY;
        public float MultistageUpZ;
        public float MultistageFov;
        public float MultistageFarPlane;
        public float MultistageNearPlane;

        /// <summary>
        /// Null until assigned or until Load meets a StageInfos element.
        /// </summary>
        public StageConfigInfo[] SelectedStages;
    }
}
