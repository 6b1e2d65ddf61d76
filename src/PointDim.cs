/*
 * Labels a picked line, line string or shape with where a clicked point falls along it. The keyin
 * handler installs a new tool. Once the agenda holds an element, each data button projects the
 * click onto the first element's curve in XY and places a text element reading fraction_length at
 * the click. Prompts change with whether the agenda is empty, and reset or restart exits the tool.
 */
using Bentley.MstnPlatformNET;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnSQL;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;

namespace Addin
{
    class AutoDimTool : DgnElementSetTool
    {
        #region constructor
        public AutoDimTool()
        {


        }
        #endregion
        /// <summary>
        /// Create a textElement for putting Annotation
        /// </summary>
        /// <param name="ptOrigin"></param>
        /// <param name="txt"></param>
        /// <returns></returns>
        private Element CreateElement( DPoint3d ptOrigin, string txt)
        {
            DgnFile file = Session.Instance.GetActiveDgnFile();
            DgnTextStyle txtStyle = DgnTextStyle.GetSettings(file);
            // The property is set before the TextBlock is built so that the block is made with it.
            txtStyle.SetProperty(TextStyleProperty.MarginVJust, 2u);
            TextBlock block = new TextBlock(txtStyle, Session.Instance.GetActiveDgnModel());
            block.SetUserOrigin(ptOrigin);
            block.AppendText(txt);
            // The returned element is not yet in any model; OnDataButton adds it.
            return TextHandlerBase.CreateElement(null, block);
        }

        #region event and overrides
    

        protected override bool OnDataButton(DgnButtonEvent ev)
        {
           
            // With an empty agenda the click only goes to the base class.
            if (this.ElementAgenda.GetCount() == 0)
                return base.OnDataButton(ev);

            // Only the first agenda element is labelled, even when several are selected.
            var element = this.ElementAgenda.GetFirst();

            // Stays null for any other element type, so the click then only passes to the base
            // class.
            CurveVector curveVector = null;
            if(element.ElementType == MSElementType.Line)
            {
                var l = element as LineElement;
                curveVector = l.GetCurveVector();
            }
            else if (element.ElementType == MSElementType.LineString)
            {
                var l = element as LineStringElement;
                curveVector = l.GetCurveVector();
            }
            else if (element.ElementType == MSElementType.Shape)
            {
                var l = element as ShapeElement;
                curveVector = l.GetCurveVector();
            }

            if(curveVector!=null)
            {
                // The projection ignores Z and is bounded to the curve's extent.
                var location = curveVector.ClosestPointBoundedXY(ev.Point);

                if(location!=null)
                {
                    // Fraction is scaled by the total length of all curve parts; e.g. fraction
                    // 0.25 on a 40-unit line gives len 10.
                    double len = location.Fraction*curveVector.SumOfLengths();
                    // The fraction and length are joined by an underscore with default ToString
                    // formatting, e.g. "0.25_10".
                    string txt = location.Fraction.ToString() + "_" + len.ToString();
                    // The text is anchored at the click point, not at the projected point on the
                    // curve.
                    Element textElement = CreateElement(ev.Point, txt);
                    if (textElement != null)
                        textElement.AddToModel(); 
                }

            }

            return base.OnDataButton(ev);
        }

        /// <summary>
        /// Prompt for the next action.
        /// </summary>
        protected override void SetupAndPromptForNextAction()
        {
            MessageCenter.Instance.StatusCommand = "测试";

            // The prompt asks for an element while the agenda is empty, then for the label
            // position.
            if (this.ElementAgenda.GetCount() == 0)
            {
                MessageCenter.Instance.StatusPrompt = "选择元素";
            }
            else
                MessageCenter.Instance.StatusPrompt = "点击标注位置";
        }
        /// <summary>
        /// Called when a tool is restarted.
        /// </summary>
        protected override void OnRestartTool()
        {
            // exit tool
            ExitTool();
        }
        protected override bool OnResetButton(DgnButtonEvent ev)
        {
            // Reset ends the tool outright instead of going back to element selection.
            ExitTool();
            return true;
        }
        protected override void OnPostInstall()
        {
            // Turns on snapping and AccuDraw so the label click can lock to geometry.
            AccuSnap.SnapEnabled = true;
            AccuDraw.Active = true;
            base.OnPostInstall();
        }

        /// <summary>
        /// return Error to cancel change
        /// return Success to use default
        /// <para>set e.Notification for other changes</para>
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public override StatusInt OnElementModify(Element element)
        {
            // Returning Error refuses every modification, so the tool leaves the selected elements
            // unchanged.
            return StatusInt.Error;
        }
        #endregion
        /// <summary>
        /// install tool
        /// </summary>
        public static void InstallNewInstance()
        {
            AutoDimTool tool = new AutoDimTool();
            if (tool != null) tool.InstallTool();
        }

    }




    class KeyinCommands
    {
        public static void CreateDim( string unparsed)
        {
            // The unparsed keyin text is ignored, and each call installs a new tool.
            AutoDimTool.InstallNewInstance();
        }
    }
}
