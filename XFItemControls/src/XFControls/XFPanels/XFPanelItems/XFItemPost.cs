using System.Drawing;
using FBEntities.FBObjects;
using XFControls.Utils;

namespace XFControls.XFPanels.XFPanelItems
{
    /// <summary>The part of a post row that a tap hit.</summary>
    public enum XFItemPostArea
    {
        Post,
        Comments,
        Likes
    }

    /// <summary>
    /// A news feed row for one post, painted by XFItemPostUtils: the poster's picture, the author
    /// and recipients, the message, the link's picture when it has a link, the time and the
    /// comment and like counts. A tap raises Click with ClickedArea telling what it hit.
    /// </summary>
    public class XFItemPost : XFItemBase
    {
        private static readonly Graphics _measure = Graphics.FromImage(new Bitmap(1, 1));
        private Rectangle _commentsRec;
        private Rectangle _likesRec;
        private int _height;

        public FBPost Post { get; private set; }
        public XFItemPostArea ClickedArea { get; private set; }

        public XFItemPost(FBPost post)
        {
            Post = post;
            ItemType = XFItemType.Clickable;
            Style = new XFItemStyle
            {
                TextFont = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular),
                TextColor = Color.Black,
                BackgroundColor = Color.White,
                SelectedBackgroundColor = Color.FromArgb(216, 223, 234),
                BorderBottomColor = Color.FromArgb(189, 182, 189),
                Padding = 5
            };
        }

        /// <summary>A post with a link shows its picture.</summary>
        private bool pictures
        {
            get { return !string.IsNullOrEmpty(Post.link); }
        }

        public override int GetHeight()
        {
            if (_height > 0)
                return _height;
            lock (_measure)
                _height = (pictures
                    ? XFItemPostUtils.ItemGetPicturesHeight(this, _measure, 0, 0, GetWidth(), Style, Post, ref _commentsRec, ref _likesRec)
                    : XFItemPostUtils.ItemGetMessageHeight(this, _measure, 0, 0, GetWidth(), Style, Post, ref _commentsRec, ref _likesRec))
                    + Style.PaddingBottom;
            return _height;
        }

        public override void ResetHeight()
        {
            _height = 0;
        }

        public override void ItemPaint(Graphics g, int x, int y)
        {
            base.ItemPaint(g, x, y);
            if (pictures)
                XFItemPostUtils.ItemPaintPictures(this, g, x, y, GetWidth(), Style, Post, ref _commentsRec, ref _likesRec);
            else
                XFItemPostUtils.ItemPaintMessage(this, g, x, y, GetWidth(), Style, Post, ref _commentsRec, ref _likesRec);
        }

        public override void OnMouseDown(int x, int y)
        {
            base.OnMouseDown(x, y);
            ClickedArea = _likesRec.Contains(x, y) ? XFItemPostArea.Likes
                : _commentsRec.Contains(x, y) ? XFItemPostArea.Comments : XFItemPostArea.Post;
        }
    }
}
