/*
 * Lays out one post row on a Graphics: the poster icon in a 45-pixel column, then a line with the
 * poster and recipients, an optional name, the message, an optional 90-pixel picture, the relative
 * time and the comment and like actions. Each step takes the running Y by reference, draws at it
 * and moves it down, so the order of calls is the order of the lines. The two Get...Height methods
 * run the same text steps on the given Graphics but skip the icon, and use getPictureHeight in
 * place of drawPictures, so the Y they return matches the matching paint method. All four set the
 * comments and likes tap rectangles through their ref parameters.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace XFControls.XFPanels.XFPanelItems {
    using XFControls;
    using FBEntities.FBObjects;
    using FBEntities.FBConnections;
    using System.Drawing.Imaging;
    using XFControls.Utils;
    using LocalizationStrings = SyveNix.Settings.LocalizationStrings;

    internal class XFItemPostUtils {
        /// <summary>
        /// Side of the poster icon and width of the icon column; twice this is the side of a post
        /// picture.
        /// </summary>
        static int _pictureWidth = 45;
        /// <summary>
        /// Gap added below every line, and after each horizontal piece in writeFromTo.
        /// </summary>
        static int _lineSpace = 5;

        public static int ItemGetMessageHeight(XFItemPost xFItemPost, Graphics g, int x, int y, int width, XFItemStyle Style, FBPost Post, ref Rectangle commentsRec, ref Rectangle likesRec) {
            // The text column starts after the doubled left padding and the icon, and the width
            // loses the same plus the right padding. Example: x 0, PaddingLeft 5, PaddingRight 5
            // and width 240 give currX 55 and width 180, so lines end at 235.
            int currX = x + (Style.PaddingLeft * 2) + _pictureWidth;
            int currY = (y + Style.PaddingTop);
            width -= _pictureWidth + (Style.PaddingLeft * 2) + Style.PaddingRight;

            writeFromTo(Post, Style, currX, ref currY, width, g);
            writeMessage(Post, Style, currX, ref currY, width, g);
            writePostTime(Post, Style, currX, ref currY, g);
            drawActions(Post, Style, currX, ref currY, g, ref commentsRec, ref likesRec);
            // The result is an absolute bottom Y, not a height relative to y.
            return currY;
        }

        public static int ItemGetPicturesHeight(XFItemPost item, Graphics g, int x, int y, int width, XFItemStyle Style, FBPost Post, ref Rectangle commentsRec, ref Rectangle likesRec) {
            int currX = x + (Style.PaddingLeft * 2) + _pictureWidth;
            int currY = (y + Style.PaddingTop);
            width -= _pictureWidth + (Style.PaddingLeft * 2) + Style.PaddingRight;

            writeFromTo(Post, Style, currX, ref currY, width, g);
            writeName(Post, Style, currX, ref currY, width, g);
            writeMessage(Post, Style, currX, ref currY, width, g);
            // As in drawPictures, only a post with a link has a picture.
            if (!string.IsNullOrEmpty(Post.link)) getPictureHeight(ref currY, item);
            writePostTime(Post, Style, currX, ref currY, g);
            drawActions(Post, Style, currX, ref currY, g, ref commentsRec, ref likesRec);
            return currY;
        }

        public static int ItemPaintMessage(XFItemPost item, Graphics g, int x, int y, int width, XFItemStyle Style, FBPost Post, ref Rectangle commentsRec, ref Rectangle likesRec) {
            int currX = x + (Style.PaddingLeft * 2) + _pictureWidth;
            int currY = (y + Style.PaddingTop);
            width -= _pictureWidth + (Style.PaddingLeft * 2) + Style.PaddingRight;
            // The icon goes first, in the square at the style's left and top padding.
            drawPosterImage(item, g, Style, Post);
            writeFromTo(Post, Style, currX, ref currY, width, g);
            writeMessage(Post, Style, currX, ref currY, width, g);
            writePostTime(Post, Style, currX, ref currY, g);
            drawActions(Post, Style, currX, ref currY, g, ref commentsRec, ref likesRec);
            return currY;
        }

        public static int ItemPaintPictures(XFItemPost item, Graphics g, int x, int y, int width, XFItemStyle Style, FBPost Post, ref Rectangle commentsRec, ref Rectangle likesRec) {
            int currX = x + (Style.PaddingLeft * 2) + _pictureWidth;
            int currY = (y + Style.PaddingTop);
            width -= _pictureWidth + (Style.PaddingLeft * 2) + Style.PaddingRight;
            drawPosterImage(item, g, Style, Post);
            writeFromTo(Post, Style, currX, ref currY, width, g);

            writeName(Post, Style, currX, ref currY, width, g);
            writeMessage(Post, Style, currX, ref currY, width, g);
            drawPictures(item, Post, Style, currX, ref currY, width, g);
            writePostTime(Post, Style, currX, ref currY, g);
            drawActions(Post, Style, currX, ref currY, g, ref commentsRec, ref likesRec);
            return currY;
        }

        private static void drawPosterImage(XFItemPost item, Graphics g, XFItemStyle Style, FBPost Post) {
            string iconurl = "";
            // A post's own icon wins; otherwise the poster's profile picture address is used.
            if (!string.IsNullOrEmpty(Post.icon)) iconurl = Post.icon;
            else iconurl = Post.from.ToPerson().Picture.url;
            XFGraphics.DrawIcon(item, iconurl, g, new Rectangle(Style.PaddingLeft, Style.PaddingTop, _pictureWidth, _pictureWidth));
        }

        private static void writeFromTo(FBPost Post, XFItemStyle Style, int currX, ref int currY, int width, Graphics g) {
            // origY carries the height of the poster line out; recipients are drawn at the
            // starting Y and add nothing to it.
            int origY = currY;
            // The line's right edge; currX moves along it.
            int right = currX + width;

            using (var brush = new SolidBrush(Color.Navy))
            using (var Font = new Font(Style.TextFont.Name, Style.TextFont.Size + 1F, FontStyle.Bold)) {
                if (Post != null) {
                    g.DrawString(Post.from.name, Font, brush, currX, currY);
                    SizeF size = g.MeasureString(Post.from.name, Font);
                    // The returned Y is the poster name's height plus the gap, and currX moves
                    // past the name so the arrow follows on the same line.
                    origY = (int)(origY + size.Height) + _lineSpace;
                    currX = (int)(currX + size.Width) + _lineSpace;
                }
            }

            // Recipients appear only for a non-empty to list: an arrow, then the names in order,
            // each but the last followed by a comma.
            if (Post.to != null && Post.to.data.Count > 0) {
                string arrow = ">";
                string written = "";
                using (var brush = new SolidBrush(Color.Black)) {
                    g.DrawString(arrow, Style.TextFont, brush, currX, currY);
                }
                currX += (int)g.MeasureString(arrow, Style.TextFont).Width + _lineSpace;

                for (int i = 0; i < Post.to.data.Count; i++) {
                    var recipient = Post.to.data[i];

                    string str = recipient.name;
                    if (i < Post.to.data.Count - 1) str += ", ";

                    using (SolidBrush brush = new SolidBrush(Color.Navy)) {
                        if (Post != null) {
                            Font Font = new Font(Style.TextFont.Name, Style.TextFont.Size + 1F, FontStyle.Bold);
                            SizeF size = g.MeasureString(str, Font);
                            // Example: right 235, currX 120 and a 40-pixel "Ann, " give 160, so it
                            // is drawn; a next name 90 wide would reach 250 and end the loop.
                            int newCurrX = (int)(currX + size.Width);
                            // Once a name would pass the right edge, it and every later name are dropped.
                            // Only when no recipient has been written yet is that name drawn
                            // shortened with an ellipsis.
                            if (newCurrX > right) {
                                if (string.IsNullOrEmpty(written) && currX < right)
                                    g.DrawString(XFControlUtils.EllipsisWord(right - currX, str, Font), Font, brush, currX, currY);
                                // The font is made per recipient and disposed on both the break
                                // path and the normal path.
                                Font.Dispose();
                                break;
                            }
                            g.DrawString(str, Font, brush, currX, currY);
                            currX = newCurrX;
                            written += str;
                            Font.Dispose();
                        }
                    }
                }
            }
            currY = origY;
        }

        private static void writeName(FBPost Post, XFItemStyle Style, int currX, ref int currY, int width, Graphics g) {
            using (var brush = new SolidBrush(Style.TextColor)) {
                // With no name there is no line and no gap, so currY stays as it was.
                if (Post == null || string.IsNullOrEmpty(Post.name)) return;
                // The string returned by GetSizedString is both drawn and measured, so the advance
                // fits the text actually shown.
                string name = XFControlUtils.GetSizedString(width, Post.name, Style.TextFont);
                XFControlUtils.DrawJustifiedString(g, currX, currY, width, name, Style.TextFont, brush.Color, false);
                int height = (int)g.MeasureString(name, Style.TextFont).Height;
                currY = currY + height + _lineSpace;
            }
        }

        private static void writeMessage(FBPost Post, XFItemStyle Style, int currX, ref int currY, int width, Graphics g) {
            using (var brush = new SolidBrush(Style.TextColor)) {
                // An empty message likewise adds nothing; unlike the name, the message is drawn
                // with plain DrawString, not justified.
                if (Post == null || string.IsNullOrEmpty(Post.message)) return;
                string msg = XFControlUtils.GetSizedString(width, Post.message, Style.TextFont);
                g.DrawString(msg, Style.TextFont, brush, currX, currY);
                int height = (int)g.MeasureString(msg, Style.TextFont).Height;
                currY = currY + height + _lineSpace;
            }
        }

        private static void drawPictures(XFItemPost item, FBPost Post, XFItemStyle Style, int currX, ref int currY, int width, Graphics g) {
            if (!string.IsNullOrEmpty(Post.link)) {
                // The picture fills a 90 by 90 box in the text column; the 95-pixel advance must
                // stay equal to getPictureHeight or measured and painted heights drift apart.
                XFGraphics.DrawImage(item, Post.picture, g, new Rectangle(currX, currY, _pictureWidth * 2, _pictureWidth * 2), true);
                currY = currY + (_pictureWidth * 2) + _lineSpace;
            }
        }

        /// <summary>
        /// Reserves 45 * 2 + 5 = 95 pixels, the advance of drawPictures.
        /// </summary>
        private static void getPictureHeight(ref int currY, XFItemPost item) {
            currY = currY + (_pictureWidth * 2) + _lineSpace;
        }

        private static void writePostTime(FBPost Post, XFItemStyle Style, int currX, ref int currY, Graphics g) {
            using (var brush = new SolidBrush(Color.DarkSlateGray)) {
                var now = DateTime.UtcNow;
                var then = Post.created_time;
                // DateTime.Subtract ignores Kind, so created_time is compared as if it were UTC.
                var span = now.Subtract(then);
                string msg = "";

                // The largest non-zero unit wins and smaller ones are dropped: 1 day 3 hours gives
                // "1 " plus dayAgo, and 2 hours 59 minutes gives "2 " plus hoursAgo. Hours,
                // Minutes and Seconds are components, not totals.
                if (span.Days > 0) {
                    msg = span.Days == 1 ? span.Days + " " + LocalizationStrings.dayAgo : span.Days + " " + LocalizationStrings.daysAgo;
                }
                else if (span.Hours > 0) {
                    msg = span.Hours == 1 ? span.Hours + " " + LocalizationStrings.hourAgo : span.Hours + " " + LocalizationStrings.hoursAgo;
                }
                else if (span.Minutes > 0) {
                    msg = span.Minutes == 1 ? span.Minutes + " " + LocalizationStrings.minAgo : span.Minutes + " " + LocalizationStrings.minsAgo;
                }
                else if (span.Seconds > 0) {
                    msg = span.Seconds == 1 ? span.Seconds + " " + LocalizationStrings.secAgo : span.Seconds + " " + LocalizationStrings.secsAgo;
                }
                else {
                    msg = LocalizationStrings.momentsAgo;
                }

                // The time is drawn one point smaller and bold, and the line advances by its
                // height plus the gap.
                using (var Font = new Font(Style.TextFont.Name, Style.TextFont.Size - 1F, FontStyle.Bold)) {
                    g.DrawString(msg, Font, brush, currX, currY);
                    currY = currY + (_lineSpace + (int)g.MeasureString(msg, Font).Height);
                }
            }
        }

        private static void drawActions(FBPost Post, XFItemStyle Style, int currX, ref int currY, Graphics g, ref Rectangle commentsRec, ref Rectangle likesRec) {
            using (SolidBrush brush = new SolidBrush(Color.Navy)) {
                // A null post or a post of type "comment" gets no action line and no advance, and
                // the ref rectangles keep whatever the caller passed.
                if (Post != null && Post.type != "comment") {
                    // Actions are indented a further 45 pixels past the text column.
                    currX += _pictureWidth;

                    Font ActFont = new Font(Style.TextFont.Name, Style.TextFont.Size + 0.5F, FontStyle.Bold);
                    SizeF sizeOfCommentsWord = g.MeasureString(LocalizationStrings.Comments, ActFont);

                    string comments = "";
                    // Without a comments connection the label shows zero with the plural word;
                    // only a count of exactly 1 takes the singular.
                    if (Post.comments == null) comments = "(0)" + LocalizationStrings.Comments;
                    else if (Post.comments.count == 1) comments = string.Format("({0})" + LocalizationStrings.Comment, Post.comments.count);
                    else comments = string.Format("({0})" + LocalizationStrings.Comments, Post.comments.count);

                    string likes = "";
                    // Likes follow the same singular rule on PeopleWhoLiked.count.
                    if (Post.PeopleWhoLiked.count == 1) likes = string.Format("({0})" + LocalizationStrings.Like, Post.PeopleWhoLiked.count);
                    else likes = string.Format("({0})" + LocalizationStrings.Likes, Post.PeopleWhoLiked.count);
                    SizeF sizeOfCommentsNumber = g.MeasureString(comments, ActFont);
                    SizeF sizeOfLikesNumber = g.MeasureString(likes, ActFont);

                    // draw records whether either action was shown, so height is added only when
                    // something was drawn; an action not offered leaves its rectangle unchanged.
                    bool draw = false;
                    // The tap area reaches 10 pixels past the text on every side; the likes follow
                    // the comments text after a gap of a comment word's width.
                    if (Post.actions.Any(p => p.name == "Comment")) { draw = true; commentsRec = new Rectangle(currX - 10, currY - 10, (int)sizeOfCommentsNumber.Width + 20, (int)sizeOfCommentsNumber.Height + 20); g.DrawString(comments, ActFont, brush, currX, currY); }
                    // Example: currX 100, a comments label 80 wide and a Comments word 60 wide put
                    // the likes text at 240 and its rectangle at 230.
                    if (Post.actions.Any(p => p.name == "Like")) { draw = true; likesRec = new Rectangle(currX + (int)(sizeOfCommentsNumber.Width + sizeOfCommentsWord.Width) - 10, currY - 10, (int)sizeOfLikesNumber.Width + 20, (int)sizeOfLikesNumber.Height + 20); g.DrawString(likes, ActFont, brush, currX + sizeOfCommentsNumber.Width + sizeOfCommentsWord.Width, currY); }
                    // The advance uses the height of the Comments word, measured in the same font
                    // as both labels.
                    if (draw) currY = currY + ((int)sizeOfCommentsWord.Height + _lineSpace);
                    ActFont.Dispose();
                }
            }
        }
    }
}
