/*
 * Shows icons in a paged three-by-three grid and handles taps, swipes and tap-and-hold context
 * menus. PanelPaint renders the current page once into the cached _buffer and blits it on later
 * paints; reset() drops the buffer so the next paint rebuilds it. On the search and album pages a
 * child XFPanelList is hosted in Parent.Controls, and mouse events are forwarded to it while
 * _itemSelect is false. Free slots are filled with generated "Empty" icons. Clicking one raises
 * EmptyClick and slides in a list built from EmptyOptions, and ItemClick then copies the chosen
 * icon into that slot with Replace and calls SaveState.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using XFControls.XFPanels.XFPanelItems;
using XFControls.Utils;
using XFControls;
using System.Collections;
using System.Runtime.InteropServices;

namespace XFControls.XFPanels{

  public partial class XFPanelIcon : XFPanelBase, IEnumerable {
    /// <summary>
    /// With SHRG_RETURNCMD, SHRecognizeGesture returns the gesture code instead of notifying the
    /// window; RecognizeGesture compares that code with GN_CONTEXTMENU.
    /// </summary>
    private const int SHRG_RETURNCMD = 0x00000001;
    private const int GN_CONTEXTMENU = 1000;

    /// <summary>
    /// Sequential layout so the fields match the native structure passed by reference to
    /// SHRecognizeGesture.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct SHRGINFO
    {
      public int cbSize;
      public IntPtr hwndClient;
      public Point ptDown;
      public int dwFlags;
    }


    [DllImport("aygshell.dll")]
    private static extern int SHRecognizeGesture(ref SHRGINFO info);

    protected override void Dispose( bool disposing ) {
      if(disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code

    private System.ComponentModel.IContainer components;

    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
    }

    #endregion
    /// <summary>
    /// ContextPopup is raised just before the menu is shown and ContextClose after Show returns.
    /// </summary>
    public event ContextPopupEventHandler ContextPopup;
    public event ContextPopupEventHandler ContextClose;
    /// <summary>
    /// Raised before gesture recognition; a handler that sets Cancel stops the menu.
    /// </summary>
    public event ContextPopupEventHandler BeforeContextPopup;


    /// <summary>
    /// Items copied into the option list shown when an empty slot is clicked; see IconSelectPanel.
    /// </summary>
    public List<IXFItem> EmptyOptions = new List<IXFItem>();

    /// <summary>
    /// When false, DoSwipe ignores every swipe.
    /// </summary>
    public bool PanelReceiveSwipe;

    /// <summary>
    /// Child list panel shown on the search or album page; DrawIcons disposes it and sets it to
    /// null.
    /// </summary>
    protected XFPanelList CurPanel;
    /// <summary>
    /// True on icon pages. When false and CurPanel is set, mouse events go to CurPanel instead of
    /// icon hit-testing.
    /// </summary>
    protected bool _itemSelect = true;

    protected XFPanelIconBottom _bottom;

    /// <summary>
    /// Cached rendering of the current page; null means the next PanelPaint rebuilds it.
    /// </summary>
    Bitmap _buffer;

    /// <summary>
    /// Cell size, computed on the first paint; icons added before then get zero size until
    /// DrawIcons corrects it.
    /// </summary>
    int _iconHeight;
    int _iconWidth;

    protected List<IXFIcon> _items;


    ContextMenu m_context;

    public ContextMenu ContextMenu { get { return m_context; } set { m_context = value; } }
    /// <summary>
    /// Set by ShowContext and cleared at the start of each CheckContext.
    /// </summary>
    bool m_justDidContext;

    /// <summary>
    /// When _bottom.MagnifyingGlass is set, page 0 is the search page, so the icon page index is
    /// _page - 1.
    /// </summary>
    protected int _page;
    protected int _totalPages;

    /// <summary>
    /// Icon under the last press, with Number set to its absolute index; cleared by OnBlur.
    /// </summary>
    protected IXFIcon _selected;

    /// <summary>
    /// Yields icons in slot order, including generated empty icons.
    /// </summary>
    public IEnumerator GetEnumerator() {
      return _items.GetEnumerator();
    }

    /// <summary>
    /// Raised with the slot number when an empty icon is clicked.
    /// </summary>
    public event EventHandler<NumberEventArgs> EmptyClick;

    /// <summary>
    /// Sizes the panel to the screen working area and attaches a context menu with one Clear item.
    /// </summary>
    public XFPanelIcon( ) {
      InitializeComponent();
      _items = new List<IXFIcon>();
      _bottom = new XFPanelIconBottom();
      Height = Screen.PrimaryScreen.WorkingArea.Height;
      Width = Screen.PrimaryScreen.WorkingArea.Width;
      PanelReceiveSwipe = true;
      this.BackColor = Color.White;
      
      m_context = new ContextMenu();
      ContextMenu = m_context;
      var b = new MenuItem() { Text = "Clear" };
      b.Click += clear_Click;
      m_context.MenuItems.Add(b);

      // Selects the icon under the pointer as the menu opens, so clear_Click acts on that icon.
      m_context.Popup += (o, e) => {
        Point p = PointToClient(Control.MousePosition);
        selectIcon(p.X, p.Y);
      };
    }

    private void clear_Click(object sender, EventArgs e) {
      if(_selected == null)
        return;

      // Number holds the absolute item index set by selectIcon, so the empty icon takes exactly
      // that slot.
      var cur= _selected.Number;
      var emptyItem = GenerateEmptyIcon(cur);
      Replace(emptyItem, cur);
    }

    /// <summary>
    /// An out-of-range index is ignored; removal shifts every later icon back one slot.
    /// </summary>
    public void ClearItem(  int item ) {
      if(item >= _items.Count || item < 0)
        return;

      _items.RemoveAt(item);
      Reset();
    }

    public void ClearItems() {
      _items.Clear();
      Reset();
    }

    /// <summary>
    /// A start at or past the end does nothing.
    /// </summary>
    public void ClearItems( int start ) {
      if(start < _items.Count) {
        _items.RemoveRange(start, _items.Count - start);
        Reset();
      }
    }

    /// <summary>
    /// No range check here: List.RemoveRange throws when start or count fall outside the list.
    /// </summary>
    public void ClearItems( int start, int count ) {
      _items.RemoveRange(start, count);
      Reset();
    }

    public override void DoSwipe( Point mouseDown, Point mouseUp ) {
      if(PanelReceiveSwipe == false)
        return;
      // A swipe counts only when horizontal travel exceeds a third of the screen width. For
      // example, at width 240 the threshold is 80, so a move from X 20 to X 120 steps back one
      // page.
      if(mouseUp.X - mouseDown.X > Screen.PrimaryScreen.WorkingArea.Width / 3) {
        if(_page > 0)
          _page--;
        // Landing on page 0 with the magnifying glass slides the search panel in from the left.
        if( _bottom.MagnifyingGlass && _page == 0) {
          _state= States.SlideRight;
          SetLeftPanel(SearchPanel());
        }
      }
      else if(mouseDown.X - mouseUp.X > Screen.PrimaryScreen.WorkingArea.Width / 3) {
        if(_page < _totalPages - 1)
          _page++;
        // Landing on the last page with an album slides the album panel in from the right.
        if(_bottom.Album && _page == _totalPages - 1) {
          _state = States.SlideLeft;
          SetRightPanel(AlbumPanel());
        }
      }

      // Drops the buffer so the next paint renders the new page.
      reset();
      this.Invalidate();
    }



    public void Add(IXFIcon item) {
      // An index of Count + 1 is always past the end, so the overload appends.
      Add(item, _items.Count + 1);
    }

    public void Add(IXFIcon item, int index) {
      item.Height = _iconHeight;
      item.Width = _iconWidth;
      item.Parent = this;
      // An index above Count appends; otherwise Insert puts the icon before the current occupant.
      // The buffer is not reset here, so the icon shows only after the next rebuild.
      if(index > _items.Count)
        _items.Add(item);
      else
        _items.Insert(index, item);
    }

    public void Replace(IXFIcon item, int index) {
      item.Height = _iconHeight;
      item.Width = _iconWidth;
      item.Parent = this;
      if(index > _items.Count)
        _items.Add(item);
      else {
        // Insert followed by RemoveAt(index + 1) swaps out the old occupant: [A,B,C] with
        // Replace(X,1) becomes [A,X,B,C] and then [A,X,C].
        _items.Insert(index, item);
        _items.RemoveAt(index + 1);
      }

     
      reset();
    }


    public override void PanelPaint( Graphics g ) {
      // The selection border is drawn over the cached image on every paint, so a selection change
      // needs only Invalidate.
      if(_buffer != null) {
        g.DrawImage(_buffer, 0, 0);
        drawSelected(g);
        return;
      }
      // One eighth of the height is kept for the bottom bar. For example, width 240 and height 320
      // give 80-wide cells and (320 - 40) / 3 = 93-high cells.
      if(_iconHeight <= 0 || _iconWidth <= 0) {
        Height = Parent != null ? Parent.Height : Screen.PrimaryScreen.WorkingArea.Height;
        _iconWidth = Width / 3;
        _iconHeight = (Height - (Height >> 3)) / 3;
      }
      _buffer = XFBitmapFactory.GetBitmap(Width, Height);

      // A tempPage of -1 is the search page; the album test uses _page, the raw page number.
      var tempPage = _bottom.MagnifyingGlass ? _page - 1 : _page;
      if(tempPage == -1) {
        DrawSearch();
      }
      else if(_page == _totalPages - 1) {
        DrawAlbum();
      }
      else {
        DrawIcons(tempPage);
      }
      // Recurses once; _buffer is now set, so the call only blits.
      PanelPaint(g);
    }

    /// <summary>
    /// Each rebuild disposes the previous child panel and adds a new album panel to
    /// Parent.Controls, so Parent must be non-null.
    /// </summary>
    void DrawAlbum() {

      if(CurPanel == null)
        CurPanel = AlbumPanel();
      else {
        if(Parent.Controls.Contains(CurPanel))
          Parent.Controls.Remove(CurPanel);
        CurPanel.Dispose();

        CurPanel = AlbumPanel();
      }

      Parent.Controls.Add(CurPanel);
 

      // From here mouse input is forwarded to the album panel.
      _itemSelect = false;
      using(var g = Graphics.FromImage(_buffer)) {
        g.Clear(this.BackColor);
        CurPanel.PanelPaint(g);
        // The bottom bar starts just below the three icon rows, at _iconHeight * 3.
        _bottom.Draw(g, _iconHeight * 3, Height >> 3, _page, _totalPages);
      }
    }

    /// <summary>
    /// Same flow as DrawAlbum, but hosts the search panel.
    /// </summary>
    void DrawSearch() {

      if(CurPanel == null)
        CurPanel = SearchPanel();
      else {
        if(Parent.Controls.Contains(CurPanel))
          Parent.Controls.Remove(CurPanel);
        CurPanel.Dispose();

        CurPanel = SearchPanel();
      }

      Parent.Controls.Add(CurPanel);

      _itemSelect = false;
      using(var g = Graphics.FromImage(_buffer)) {
        g.Clear(this.BackColor);
        CurPanel.PanelPaint(g);
        _bottom.Draw(g, _iconHeight * 3, Height >> 3, _page, _totalPages);
      }
    }

     void DrawIcons(int tempPage) {

       // Removes any search or album panel so mouse input returns to icon hit-testing.
       if(CurPanel != null) {
         if(Parent.Controls.Contains(CurPanel))
           Parent.Controls.Remove(CurPanel);
         CurPanel.Dispose();
         CurPanel = null;

       }
      int X, Y;
      int start;

      start = 0;
      _itemSelect = true;
      using(var g = Graphics.FromImage(_buffer)) {
        g.Clear(this.BackColor);
        // Icons are laid out in row-major order from tempPage * 9. On page 1, for example, slot 4
        // shows item 13 at column 1, row 1.
        var counter = tempPage * 9;
        for(; counter < _items.Count && start < 9; counter++) {
          X = start % 3;
          Y = start / 3;
          // These icons were added before the first paint, when the cell size was still zero.
          if(_items[counter].Width == 0 || _items[counter].Height == 0) {
            _items[counter].Width = _iconWidth;
            _items[counter].Height = _iconHeight;
          }
          _items[counter].PaintIcon(g, X * _iconWidth, Y * _iconHeight);
          start++;

        }

        // Free slots get empty icons numbered with their absolute index. They are appended to
        // _items, so selectIcon finds an icon in every slot of this page.
        for(counter = start; counter < 9; counter++) {

          //create empty icon
          var i = GenerateEmptyIcon(start + tempPage * 9);
          Add(i);
          X = start % 3;
          Y = start / 3;
          i.PaintIcon(g, X * _iconWidth, Y * _iconHeight);
          start++;
        }
        _bottom.Draw(g, _iconHeight * 3, Height >> 3, _page, _totalPages);
      }
    }

    /// <summary>
    /// Empty icons show the text "Empty" with the "plus" image key, and their clicks go to
    /// EmptyClickMethod.
    /// </summary>
    protected IXFIcon GenerateEmptyIcon(int cur) {

      var text= "Empty";
      var i = new XFIcon(text, "plus") { Width = _iconWidth, Height = _iconHeight, Number = cur , IsEmpty = true };
      i.Click += new EventHandler<EventArgs>(EmptyClickMethod);
      return i;
    }

    /// <summary>
    /// Raises EmptyClick with the slot number and then, on the owning panel, slides in the option
    /// list for that slot.
    /// </summary>
    void EmptyClickMethod( object sender, EventArgs args ) {
      var number= ((IXFIcon)sender).Number;
      if(EmptyClick != null)
        EmptyClick(sender, new NumberEventArgs(number));

      var item = sender as IXFIcon;
      if(item.Parent == null)
        return;
      var panel = item.Parent as XFPanelIcon;
      panel.SetRightPanel(IconSelectPanel(number));

      panel.EnableSlide();
    }

    /// <summary>
    /// The list begins with a back header and then holds one copy of each EmptyOptions item, tagged
    /// for the slot by CopyItems.
    /// </summary>
    private XFPanelBase IconSelectPanel( int number ) {
      var ans = new XFPanelList();
      var nav = new XFItemBackHeader();
      ans.Add(nav);
      foreach(var option in EmptyOptions) {
        var copy = ans.AddCopy(option);
        CopyItems(copy, number);
      }
      return ans;
    }


    /// <summary>
    /// Walks containers recursively. Copies tagged with an icon get ItemClick, and the icon's
    /// Number is set to the slot; untagged copies receive the slot number as a boxed int Tag.
    /// </summary>
    private void CopyItems( IXFItem optCpy, int number ) {
      if(optCpy is IXFItemContainer) {
        foreach(var child in ((IXFItemContainer)optCpy).GetItems()) {
          CopyItems(child, number);
        }
      }
      if(optCpy.Tag is IXFIcon) {
        optCpy.Click += new EventHandler<EventArgs>(ItemClick);
        ((IXFIcon)optCpy.Tag).Number = number;
      }

      else if(optCpy.Tag == null)
        optCpy.Tag = number;

    }

    /// <summary>
    /// The icon panel is normally the list's LeftPanel. When the list was reached through another
    /// panel, the code looks two levels back and re-points LeftPanel to the icon panel before
    /// sliding.
    /// </summary>
    protected void ItemClick(object o, EventArgs e) {
      var item = (IXFItem)o;
      var parent = (XFPanelList)item.Parent;
      if(parent == null)
        return;
      var lp = parent.LeftPanel as XFPanelIcon;
      if(item.Tag == null)
        return;
      if(lp == null) {
        if(parent.LeftPanel == null || parent.LeftPanel.LeftPanel == null)
          return;
        lp = parent.LeftPanel.LeftPanel as XFPanelIcon;
        if(lp == null)
          return;
        parent.SetLeftPanel(parent.LeftPanel.LeftPanel);
      }

      // The copy keeps the Number set by CopyItems, so it lands in the slot that was clicked.
      var newIcon = ((IXFIcon)item.Tag).GetCopy();
      lp.Replace(newIcon, newIcon.Number);
      parent.EnableSlide();
      // SaveState runs on the panel that built the option list.
      SaveState();
    }

    void drawSelected(Graphics g) {
      if(_selected != null)
        g.DrawRoundedBorder(Color.Blue, _selected.ImageRectange, _selected.ImageRectange.Height >> 2, 5, XFGraphicExtensions.RoundedCorners.All);
    }

    /// <summary>
    /// Disposes and forgets the cached page image, forcing a full redraw on the next paint.
    /// </summary>
    void reset() {
      if(_buffer != null)
        _buffer.Dispose();
      _buffer = null;
    }

    /// <summary>
    /// Repaints only when an icon was actually selected.
    /// </summary>
    public void OnBlur() {
      if(_selected != null) {
        _selected.Selected = false;
        this.Invalidate();
      }
      _selected = null;
    }

    protected override void OnMouseDown( MouseEventArgs e ) {
      base.OnMouseDown(e);
      // On the search and album pages the child panel receives the press instead.
      if(!_itemSelect && CurPanel != null) {
        CurPanel.MouseDown(e);
        return;
      }
      switch(_state) {
        case States.Click:
          selectIcon(e.X, e.Y);
          break;
        default:
          OnBlur();
          break;
      }
      // Runs after selection so ShowContext can check which icon was pressed.
      CheckContext(e, this, Handle);
    }

    /// <summary>
    /// Gesture recognition runs only when BeforeContextPopup handlers leave Cancel unset.
    /// </summary>
    protected void CheckContext( MouseEventArgs e, Control control, IntPtr hwnd ) {
      this.m_justDidContext= false;
      if( this.m_context != null ) {
        ContextPopupEventArgs eContext= new ContextPopupEventArgs( e.X, e.Y );
        this.OnBeforeContextPopup( eContext );
        bool bRecognizedGesture= false;
        if( !eContext.Cancel )
          bRecognizedGesture= this.RecognizeGesture( hwnd, e.X, e.Y );
        if( bRecognizedGesture )
          this.ShowContext( control, eContext );
      }
    }

    protected void ShowContext( Control control, ContextPopupEventArgs eContext ) {
     if( this.m_context != null ) {
        m_justDidContext= true;
        // The menu opens only over a non-empty icon; m_justDidContext is set even when nothing is
        // shown.
        if(_selected != null && !_selected.IsEmpty) {
            this.OnContextPopup( eContext );
            this.m_context.Show( control, new Point( eContext.X, eContext.Y ) );
            this.OnContextClose( eContext );
        }
       }
     }

    protected bool RecognizeGesture( IntPtr hwnd, int x, int y ) {
      SHRGINFO shrgi = new SHRGINFO();
      // cbSize must equal the marshalled size of the structure.
      shrgi.cbSize= Marshal.SizeOf( shrgi );
      shrgi.ptDown= new Point( x, y );
      shrgi.dwFlags= SHRG_RETURNCMD;
      shrgi.hwndClient= hwnd;
      int result= SHRecognizeGesture(ref shrgi);
      return result == GN_CONTEXTMENU;
    }

    protected void OnBeforeContextPopup( ContextPopupEventArgs e ) {
      if( this.BeforeContextPopup != null )
        this.BeforeContextPopup( this, e );
    }

    protected void OnContextClose( ContextPopupEventArgs e ) {
      if( this.ContextClose != null )
        this.ContextClose( this, e );
    }

    /// <summary>
    /// Virtual so subclasses can react before the menu appears.
    /// </summary>
    protected virtual void OnContextPopup( ContextPopupEventArgs e ) {
      if( this.ContextPopup != null )
        this.ContextPopup( this, e );
    }



    /// <summary>
    /// selects the icon under the given point
    /// </summary>
    /// <param name="x" type="int"></param>
    /// <param name="y" type="int"></param>
    void selectIcon( int x, int y ) {
      // Hit-tests the nine cells with strict bounds, so a point exactly on a cell edge matches
      // none and _selected stays unchanged. For example, with 80 by 93 cells, point (100,150)
      // falls in column 1, row 1, which is cell 4, item start + 4.
      var tempPage = _bottom.MagnifyingGlass ? _page - 1 : _page;
      var start = tempPage * 9; var end = 0;
      while(end < 9) {
        var X = end % 3;
        var Y = end / 3;
        if(X * _iconWidth >= x || (X + 1) * _iconWidth <= x || Y * _iconHeight >= y || (Y + 1) * _iconHeight <= y)
          end++;
        else {
          _selected = _items[end + start];
          _selected.Number = end + start;
          _selected.Selected = true;
          this.Invalidate();
          break;
        }
      }
    }

    protected override void OnMouseUp( MouseEventArgs e ) {
      // Forwarded releases skip base.OnMouseUp.
      if(!_itemSelect && CurPanel != null) {
        CurPanel.MouseUp(e);
        return;
      }
      switch(_state) {
        case States.Click:
          // The click handler may replace icons or slide panels before the selection is cleared.
          if(_selected!=null)
          _selected.OnClick();
          OnBlur();
          break;
      }
      base.OnMouseUp(e);
    }

    protected override void OnMouseMove( MouseEventArgs e ) {
      base.OnMouseMove(e);
      if(!_itemSelect &&CurPanel != null) {
        CurPanel.MouseMove(e);
        return;
      }
      // A scroll or swipe clears the selection, so a drag never ends in an icon click.
      switch(_state) {
        case States.Scroll:
          OnBlur();
          this.Invalidate();
          break;
        case States.Swipe:
          OnBlur();
          this.Invalidate();
          break;
       

      }
    }

    /// <summary>
    /// Empties the item list and frees the page buffer before base disposal.
    /// </summary>
    protected override void Dispose() {
      ClearItems();
      if(_buffer != null)
        _buffer.Dispose();
      base.Dispose();
    }

    /// <summary>
    /// Called after an icon from the option list is placed; empty here so subclasses can persist
    /// the layout.
    /// </summary>
    protected virtual void SaveState() { 
    
    }

  }

}
