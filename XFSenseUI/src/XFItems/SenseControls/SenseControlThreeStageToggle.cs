/*
 * Toggles between three positions. It paints one of three UI images to match Stage and moves to
 * the next stage on each click. The height is read once from the "toggle-on" image and cached in
 * _height until ResetHeight clears it. Painting uses the ItemRectangle stored by that same lookup.
 */
namespace XFSenseUI.XFItems.SenseControls
{
    using System.Drawing;
    using XFControls.Utils;
    using XFControls.XFPanels.XFPanelItems;

    public class SenseControlThreeStageToggle : SenseControl
    {
        /// <summary>
        /// -1 marks an unmeasured height; GetHeight replaces it with the image height.
        /// </summary>
        private int _height;

        public ThreeStageToggleStages Stage { get; set; }

        public SenseControlThreeStageToggle()
            : base()
        {
            ItemRectangle = new Rectangle();
            _height = -1;
            ItemType = XFItemType.Control;
        }

        public override int GetHeight()
        {
            if (_height > -1) return _height;

            // Only the "on" image is measured, so all three images are painted at its size.
            ItemRectangle = XFGraphics.GetImageRec(this, "toggle-on");
            _height = ItemRectangle.Height;
            return _height;
        }

        public override void ResetHeight()
        {
            _height = -1;
        }

        public override void ItemPaint(Graphics g, int x, int y)
        {
            // If Stage holds none of the three listed values, the empty image name is passed to
            // DrawUI.
            string uiImage = "";

            switch (Stage)
            {
                case  ThreeStageToggleStages.On:
                    uiImage = "toggle-on";
                            break;
                case  ThreeStageToggleStages.Off:
                            uiImage = "toggle-off";
                            break;
                case  ThreeStageToggleStages.Middle:
                            uiImage = "toggle-middle";
                            break;
            }

            DrawUI(uiImage, g, new Rectangle(x, y, ItemRectangle.Width, ItemRectangle.Height));
        }

        public override XFItemClickResult GetClickResult()
        {
            // A click moves On to Off, Off to Middle and Middle back to On. The stage changes here
            // even though the result returned is always Nothing.
            switch (Stage)
            {
                case  ThreeStageToggleStages.On:
                    Stage = ThreeStageToggleStages.Off;
                    break;
                case  ThreeStageToggleStages.Off:
                    Stage = ThreeStageToggleStages.Middle;
                    break;
                case  ThreeStageToggleStages.Middle:
                    Stage = ThreeStageToggleStages.On;
                    break;
            }

            return XFItemClickResult.Nothing;
        }
    }
}
