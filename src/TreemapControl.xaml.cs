/*
 * Lays out a squarified treemap of a ScanNode tree on a canvas and handles hover, tap and
 * right-click on its blocks. SetData flattens the tree once into _flatNodes. Each Redraw, on data
 * change or resize, clears the canvas, lays out the largest entries into _rects via Squarify and
 * WorstAspectRatio, and draws each one with DrawRect. Tapping a block shows a white outline and
 * raises NodeSelected. Right-clicking also opens a menu that passes the node and an action string
 * to ContextMenuAction.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;

namespace WhisperUI
{
    public sealed partial class TreemapControl : UserControl
    {
        public event Action<ScanNode> NodeSelected;
        private TreemapRect _selectedRect;
        private Microsoft.UI.Xaml.Shapes.Rectangle _selectionBorder;
        private ScanNode _rootNode;

        private List<TreemapRect> _rects = new List<TreemapRect>();
        /// <summary>
        /// Filled once per SetData and reused by every Redraw, so a resize only redoes the layout
        /// and the drawing.
        /// </summary>
        private List<ScanNode> _flatNodes = new List<ScanNode>();

        public TreemapControl()
        {
            InitializeComponent();
            // The layout depends on ActualWidth and ActualHeight, so every size change rebuilds
            // all blocks.
            SizeChanged += (s, e) => Redraw();
        }

        public void SetData(ScanNode node)
        {
            _rootNode = node;
            _selectedRect = null;
            _selectionBorder = null;
            _flatNodes.Clear();

            if (node != null)
            {
                FlattenTree(node, 0);
            }

            Redraw();
        }

        /// <summary>
        /// Directories down to three levels below the root are expanded into their contents.
        /// Tracing the depth values, a directory four levels below the root is not opened and is
        /// added as one block sized by its total. Only entries with a positive Size are kept.
        /// </summary>
        private void FlattenTree(ScanNode node, int depth)
        {
            // A leaf reached by recursion, such as an empty directory, is added itself. A
            // childless root also lands here, but Redraw skips drawing when the root has no
            // children.
            if (node.Children == null || node.Children.Count == 0)
            {
                if (node.Size > 0)
                    _flatNodes.Add(node);
                return;
            }

            foreach (var child in node.Children)
            {
                if (child.IsDirectory && depth < 3)
                {
                    FlattenTree(child, depth + 1);
                }
                else if (child.Size > 0)
                {
                    _flatNodes.Add(child);
                }
            }
        }

        public void Clear()
        {
            _rootNode = null;
            _selectedRect = null;
            _selectionBorder = null;
            _flatNodes.Clear();
            TreemapCanvas.Children.Clear();
            _rects.Clear();
        }

        private void Redraw()
        {
            // This also removes any selection outline. It stays hidden until the next tap, because
            // _selectionBorder is not redrawn here.
            TreemapCanvas.Children.Clear();
            _rects.Clear();

            if (_rootNode == null || _rootNode.Children == null || _rootNode.Children.Count == 0) return;
            if (ActualWidth <= 0 || ActualHeight <= 0) return;

            var sortedNodes = _flatNodes.Where(c => c.Size > 0).OrderByDescending(c => c.Size).ToList();
            if (sortedNodes.Count == 0) return;

            // Only the 500 largest entries are laid out, which caps the number of shapes on the
            // canvas.
            if (sortedNodes.Count > 500)
                sortedNodes = sortedNodes.Take(500).ToList();

            var rect = new Windows.Foundation.Rect(0, 0, ActualWidth, ActualHeight);
            Squarify(sortedNodes, rect);

            foreach (var tr in _rects)
            {
                DrawRect(tr);
            }
        }

        private void SelectRect(TreemapRect tr)
        {
            if (_selectionBorder != null)
            {
                TreemapCanvas.Children.Remove(_selectionBorder);
            }

            _selectedRect = tr;
            // Subscribers are notified before the new outline is added to the canvas.
            NodeSelected?.Invoke(tr.Node);

            // Sized and offset like the block in DrawRect, so the outline sits exactly on it. The
            // outline is added last, so it draws above the block and its labels.
            _selectionBorder = new Microsoft.UI.Xaml.Shapes.Rectangle
            {
                Width = tr.Bounds.Width - 1,
                Height = tr.Bounds.Height - 1,
                Stroke = new SolidColorBrush(Microsoft.UI.Colors.White),
                StrokeThickness = 3,
                Fill = null,
                RadiusX = 2,
                RadiusY = 2
            };
            Canvas.SetLeft(_selectionBorder, tr.Bounds.X + 0.5);
            Canvas.SetTop(_selectionBorder, tr.Bounds.Y + 0.5);
            TreemapCanvas.Children.Add(_selectionBorder);
        }

        private void ShowContextMenu(TreemapRect tr, Point pos)
        {
            var menu = new MenuFlyout();
            var openBtn = new MenuFlyoutItem { Text = "Open in Explorer", Icon = new SymbolIcon(Symbol.OpenLocal) };
            // Each menu item passes the same node with a fixed action string: "open", "copy" or
            // "delete".
            openBtn.Click += (s, e) => ContextMenuAction?.Invoke(tr.Node, "open");
            menu.Items.Add(openBtn);

            var copyBtn = new MenuFlyoutItem { Text = "Copy Path", Icon = new SymbolIcon(Symbol.Copy) };
            copyBtn.Click += (s, e) => ContextMenuAction?.Invoke(tr.Node, "copy");
            menu.Items.Add(copyBtn);

            menu.Items.Add(new MenuFlyoutSeparator());

            var deleteBtn = new MenuFlyoutItem { Text = "Delete", Icon = new SymbolIcon(Symbol.Delete), Foreground = new SolidColorBrush(ColorFromHex("FF6B6B")) };
            deleteBtn.Click += (s, e) => ContextMenuAction?.Invoke(tr.Node, "delete");
            menu.Items.Add(deleteBtn);

            menu.ShowAt(TreemapCanvas, pos);
        }

        public ScanNode SelectedNode => _selectedRect?.Node;
        public event Action<ScanNode, string> ContextMenuAction;

        /// <summary>
        /// Each pass places one row of entries along the shorter side of the space left, then cuts
        /// that strip off. Sizes are scaled against the total of the entries still unplaced, so
        /// each row gets its share of the remaining area. Entries must come in descending size
        /// order.
        /// </summary>
        private void Squarify(List<ScanNode> nodes, Windows.Foundation.Rect bounds)
        {
            if (nodes.Count == 0) return;

            long total = nodes.Sum(n => n.Size);
            if (total <= 0) return;

            var remaining = new List<ScanNode>(nodes);
            var layoutBounds = bounds;

            while (remaining.Count > 0)
            {
                // When the space is wider than tall, the row becomes a column at the left edge,
                // with heights split by size. Otherwise it becomes a band along the top, with
                // widths split by size.
                bool horizontal = layoutBounds.Width >= layoutBounds.Height;
                double mainLen = horizontal ? layoutBounds.Height : layoutBounds.Width;
                long rowTotal = remaining.Sum(n => n.Size);
                var currentRow = new List<ScanNode>();
                double currentOffset = 0;
                double currentArea = layoutBounds.Width * layoutBounds.Height;
                double currentWorst = double.MaxValue;

                foreach (var node in remaining)
                {
                    var testRow = new List<ScanNode>(currentRow) { node };
                    double testOffset = currentOffset + ((double)node.Size / rowTotal) * currentArea;
                    double testWorst = WorstAspectRatio(testRow, rowTotal, currentArea, mainLen);

                    // Entries are added while the row's worst aspect ratio does not get worse. For
                    // a 400x200 space with sizes 60 and 40, the first entry alone gives 1.2.
                    // Adding the second gives about 3.33, so the row keeps only the first entry.
                    if (currentRow.Count == 0 || testWorst <= currentWorst)
                    {
                        currentRow.Add(node);
                        currentOffset = testOffset;
                        currentWorst = testWorst;
                    }
                    else break;
                }

                long clRowTotal = currentRow.Sum(n => n.Size);
                double fracSum = (double)clRowTotal / rowTotal;
                // In that example, fracSum is 0.6, so the column is 400*0.6 = 240 wide and the
                // first block is (0,0,240,200). The rest becomes (240,0,160,200). Because that
                // space is taller than wide, the second entry is placed as a 160x200 band.
                double rowMainLen = horizontal ? layoutBounds.Width * fracSum : layoutBounds.Height * fracSum;
                double checkOffset = 0;

                foreach (var node in currentRow)
                {
                    double frac = (double)node.Size / clRowTotal;
                    double length = mainLen * frac;
                    Windows.Foundation.Rect r;

                    if (horizontal)
                        r = new Windows.Foundation.Rect(layoutBounds.X, layoutBounds.Y + checkOffset, rowMainLen, length);
                    else
                        r = new Windows.Foundation.Rect(layoutBounds.X + checkOffset, layoutBounds.Y, length, rowMainLen);

                    // Blocks 2 pixels or smaller are not drawn, but checkOffset still advances
                    // past them, so the blocks after them keep their places.
                    if (r.Width > 2 && r.Height > 2)
                        _rects.Add(new TreemapRect { Node = node, Bounds = r });

                    checkOffset += length;
                }

                if (horizontal)
                    layoutBounds = new Windows.Foundation.Rect(layoutBounds.X + rowMainLen, layoutBounds.Y, layoutBounds.Width - rowMainLen, layoutBounds.Height);
                else
                    layoutBounds = new Windows.Foundation.Rect(layoutBounds.X, layoutBounds.Y + rowMainLen, layoutBounds.Width, layoutBounds.Height - rowMainLen);

                // At least one entry is placed in every pass, so the loop always ends.
                remaining = remaining.Skip(currentRow.Count).ToList();
            }
        }

        /// <summary>
        /// Returns the largest long-to-short side ratio among the row's blocks when the row fills
        /// area in proportion to its size. The row's thickness is its area divided by mainLen. A
        /// row with zero thickness scores double.MaxValue.
        /// </summary>
        private double WorstAspectRatio(List<ScanNode> row, long totalSize, double totalArea, double mainLen)
        {
            double worst = 0;
            double rowSum = (double)row.Sum(n => n.Size) / totalSize * totalArea;
            double rowMainLen = rowSum / mainLen;
            if (rowMainLen <= 0) return double.MaxValue;

            foreach (var node in row)
            {
                double frac = (double)node.Size / totalSize;
                double nodeArea = frac * totalArea;
                double length = nodeArea / rowMainLen;
                if (length <= 0) continue;
                double ratio = Math.Max(rowMainLen / length, length / rowMainLen);
                worst = Math.Max(worst, ratio);
            }
            return worst;
        }

        private void DrawRect(TreemapRect tr)
        {
            double x = tr.Bounds.X, y = tr.Bounds.Y, w = tr.Bounds.Width, h = tr.Bounds.Height;

            // Color is picked from the name's hash, so equal names share a color within a run.
            // String hashes are randomized per process in .NET, so colors can differ between runs.
            int colorIndex = Math.Abs(tr.Node.Name?.GetHashCode() ?? 0) % _colors.Length;
            var color = ColorFromHex(_colors[colorIndex]);

            // Shrinking by 1 and offsetting by 0.5 leaves a one-pixel gap between neighboring
            // blocks.
            var rct = new Rectangle
            {
                Width = w - 1,
                Height = h - 1,
                Fill = new SolidColorBrush(color),
                Opacity = tr.Node.IsDirectory ? 0.85 : 0.65,
                RadiusX = 2,
                RadiusY = 2
            };
            Canvas.SetLeft(rct, x + 0.5);
            Canvas.SetTop(rct, y + 0.5);

            // The tooltip is placed once on entry and does not follow the pointer while it moves
            // inside the block.
            rct.PointerEntered += (s, e) => ShowTooltip(tr, e.GetCurrentPoint(TreemapCanvas).Position);
            rct.PointerExited += (s, e) => HideTooltip();
            rct.Tapped += (s, e) => SelectRect(tr);
            rct.RightTapped += (s, e) => { SelectRect(tr); ShowContextMenu(tr, e.GetPosition(TreemapCanvas)); };

            TreemapCanvas.Children.Add(rct);

            // The name label is shown only when the block is larger than 50x20. A second line with
            // the size is added only when the block is taller than 36, placed below the name.
            if (w > 50 && h > 20)
            {
                // IsHitTestVisible is false, so taps and hovers pass through the label to the
                // rectangle underneath.
                var label = new TextBlock
                {
                    Text = tr.Node.Name,
                    FontSize = w > 120 ? 12 : 10,
                    Foreground = new SolidColorBrush(Microsoft.UI.Colors.White),
                    MaxWidth = w - 8,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    IsHitTestVisible = false
                };
                Canvas.SetLeft(label, x + 4);
                Canvas.SetTop(label, y + 2);
                TreemapCanvas.Children.Add(label);

                if (h > 36)
                {
                    var sizeLabel = new TextBlock
                    {
                        Text = DiskFolderItem.FormatBytes(tr.Node.Size),
                        FontSize = 10,
                        Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(180, 255, 255, 255)),
                        MaxWidth = w - 8,
                        IsHitTestVisible = false
                    };
                    Canvas.SetLeft(sizeLabel, x + 4);
                    Canvas.SetTop(sizeLabel, y + 18);
                    TreemapCanvas.Children.Add(sizeLabel);
                }
            }
        }

        private void ShowTooltip(TreemapRect tr, Point pos)
        {
            TooltipName.Text = tr.Node.Name;
            TooltipSize.Text = DiskFolderItem.FormatBytes(tr.Node.Size) + "\n" + tr.Node.Path;
            TooltipBorder.Visibility = Visibility.Visible;
            // The tooltip is placed through its margin, 12 pixels right of and below the pointer
            // position on the canvas.
            TooltipBorder.Margin = new Thickness(pos.X + 12, pos.Y + 12, 0, 0);
        }

        private void HideTooltip()
        {
            TooltipBorder.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Expects at least six hex digits after an optional '#'. Any extra digits are ignored, and
        /// alpha is always 255.
        /// </summary>
        private static Windows.UI.Color ColorFromHex(string hex)
        {
            hex = hex.TrimStart('#');
            byte a = 255;
            byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            return Windows.UI.Color.FromArgb(a, r, g, b);
        }

        private static readonly string[] _colors = {
            "#4A90D9", "#E06C75", "#98C379", "#E5C07B", "#C678DD",
            "#56B6C2", "#BE5046", "#D19A66", "#61AFEF", "#C678DD",
            "#E06C75", "#98C379", "#D4A656", "#7EC8E3", "#FF8C94",
            "#A8E6CF", "#FFD3B6", "#FF677D", "#D4A5A5", "#9B59B6"
        };
    }

    /// <summary>
    /// Pairs a node with its layout bounds. The list of these is rebuilt on every Redraw, and each
    /// pair is captured by its shape's event handlers.
    /// </summary>
    class TreemapRect
    {
        public ScanNode Node { get; set; }
        public Windows.Foundation.Rect Bounds { get; set; }
    }
}
