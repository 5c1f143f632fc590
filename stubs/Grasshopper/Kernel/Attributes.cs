// Stand-in for the host: the canvas attributes of document objects — where an object sits on the
// canvas, how it is drawn and how it answers the mouse.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel
{
    public interface IGH_Attributes
    {
        IGH_Attributes Parent { get; set; }
        PointF Pivot { get; set; }
        RectangleF Bounds { get; set; }
        bool Selected { get; set; }
        PointF InputGrip { get; }
        PointF OutputGrip { get; }
        bool HasInputGrip { get; }
        string PathName { get; }
        bool TooltipEnabled { get; }
        void ExpireLayout();
        void PerformLayout();
        void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel);
        bool IsPickRegion(PointF point);
        GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e);
    }
}

namespace Grasshopper.Kernel.Attributes
{
    public abstract class GH_Attributes<T> : IGH_Attributes where T : IGH_DocumentObject
    {
        protected GH_Attributes(T owner) { Owner = owner; }
        public T Owner { get; }
        public IGH_Attributes Parent { get; set; }
        public PointF Pivot { get; set; }
        public RectangleF Bounds { get; set; }
        public bool Selected { get; set; }
        public virtual PointF InputGrip => new PointF(Bounds.Left, Bounds.Top + Bounds.Height / 2);
        public virtual PointF OutputGrip => new PointF(Bounds.Right, Bounds.Top + Bounds.Height / 2);
        public virtual bool HasInputGrip => true;
        public virtual string PathName => Owner.Name;
        public virtual bool TooltipEnabled => false;

        public virtual void ExpireLayout() { }
        public void PerformLayout() => Layout();
        protected virtual void Layout() { }
        public void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel) => Render(canvas, canvas.Graphics, channel);
        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) { }
        public virtual bool IsPickRegion(PointF point) => Bounds.Contains(point);

        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e) => GH_ObjectResponse.Ignore;

        /// <summary>Draws a wire from each source's output grip to this input grip.</summary>
        protected static void RenderIncomingWires(Graphics g, IGH_Param param, PointF inputGrip)
        {
            using (var pen = new Pen(Color.FromArgb(180, 0, 0, 0), 2f))
                foreach (var source in param.Sources)
                {
                    var from = source.Attributes.OutputGrip;
                    float dx = Math.Max(20, Math.Abs(inputGrip.X - from.X) / 2);
                    g.DrawBezier(pen, from, new PointF(from.X + dx, from.Y), new PointF(inputGrip.X - dx, inputGrip.Y), inputGrip);
                }
        }
    }

    /// <summary>An object whose size the user can change; it keeps the size it is given.</summary>
    public abstract class GH_ResizableAttributes<T> : GH_Attributes<T> where T : IGH_DocumentObject
    {
        protected GH_ResizableAttributes(T owner) : base(owner) { }
        protected virtual Size MinimumSize => new Size(50, 20);
        /// <summary>
        /// MinimumSize and SizingBorders are only declared in this stub, and no mouse handling here
        /// resizes the object; Grasshopper's resizable attributes let the user drag the borders to
        /// resize.
        /// </summary>
        protected virtual Padding SizingBorders => new Padding(4);
    }

    /// <summary>A parameter on its own on the canvas: a capsule with its nickname.</summary>
    public class GH_FloatingParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_FloatingParamAttributes(IGH_Param owner) : base(owner) { }
        /// <summary>
        /// The floating parameter box is always 60 by 20 at its pivot in this stub, whereas
        /// Grasshopper sizes the capsule to fit the parameter's nickname.
        /// </summary>
        protected override void Layout() { Bounds = new RectangleF(Pivot, new SizeF(60, 20)); }
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel == GH_CanvasChannel.Wires) { RenderIncomingWires(graphics, Owner, InputGrip); return; }
            if (channel != GH_CanvasChannel.Objects) return;
            using (var capsule = GH_Capsule.CreateCapsule(Bounds, GH_Palette.Normal))
            {
                capsule.Text = Owner.NickName;
                capsule.AddInputGrip(InputGrip);
                capsule.AddOutputGrip(OutputGrip);
                capsule.Render(graphics, Selected, Owner.Locked, false);
            }
        }
    }

    /// <summary>An input or output of a component; its component lays it out and draws it.</summary>
    public class GH_LinkedParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_LinkedParamAttributes(IGH_Param owner, IGH_Attributes parent) : base(owner) { Parent = parent; }
    }

    /// <summary>A component: a box with its nickname, its inputs on the left and outputs on the right.</summary>
    public class GH_ComponentAttributes : GH_Attributes<IGH_Component>
    {
        private const float ParamWidth = 30, RowHeight = 20, BodyWidth = 60;
        public GH_ComponentAttributes(IGH_Component owner) : base(owner)
        {
            foreach (var p in owner.Params.Input.Concat(owner.Params.Output))
                p.Attributes = new GH_LinkedParamAttributes(p, this);
        }
        /// <summary>
        /// This stub lays out fixed column widths and splits the height evenly across the rows;
        /// Grasshopper measures the parameter nicknames and the component's icon or name when
        /// sizing the component and its inputs and outputs.
        /// </summary>
        protected override void Layout()
        {
            var inputs = Owner.Params.Input;
            var outputs = Owner.Params.Output;
            float height = Math.Max(1, Math.Max(inputs.Count, outputs.Count)) * RowHeight;
            Bounds = new RectangleF(Pivot, new SizeF(2 * ParamWidth + BodyWidth, height));
            for (int i = 0; i < inputs.Count; i++)
            {
                inputs[i].Attributes.Bounds = new RectangleF(Pivot.X, Pivot.Y + i * height / inputs.Count, ParamWidth, height / inputs.Count);
                inputs[i].Attributes.Pivot = inputs[i].Attributes.Bounds.Location;
            }
            for (int i = 0; i < outputs.Count; i++)
            {
                outputs[i].Attributes.Bounds = new RectangleF(Pivot.X + ParamWidth + BodyWidth, Pivot.Y + i * height / outputs.Count, ParamWidth, height / outputs.Count);
                outputs[i].Attributes.Pivot = outputs[i].Attributes.Bounds.Location;
            }
        }
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel == GH_CanvasChannel.Wires)
            {
                foreach (var p in Owner.Params.Input) RenderIncomingWires(graphics, p, p.Attributes.InputGrip);
                return;
            }
            if (channel != GH_CanvasChannel.Objects) return;
            using (var capsule = GH_Capsule.CreateCapsule(Bounds, GH_Palette.Normal))
            {
                foreach (var p in Owner.Params.Input) capsule.AddInputGrip(p.Attributes.InputGrip);
                foreach (var p in Owner.Params.Output) capsule.AddOutputGrip(p.Attributes.OutputGrip);
                capsule.Render(graphics, Selected, Owner.Locked, false);
            }
            var body = new RectangleF(Bounds.X + ParamWidth, Bounds.Y, BodyWidth, Bounds.Height);
            graphics.FillRectangle(Brushes.DimGray, body);
            var centre = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
            graphics.DrawString(Owner.NickName, GH_FontServer.StandardBold, Brushes.White, body, centre);
            foreach (var p in Owner.Params.Input.Concat(Owner.Params.Output))
                graphics.DrawString(p.NickName, GH_FontServer.Standard, Brushes.Black, p.Attributes.Bounds, centre);
            if (!string.IsNullOrEmpty(Owner.Message))
                graphics.DrawString(Owner.Message, GH_FontServer.Standard, Brushes.Black,
                    new RectangleF(Bounds.X - 40, Bounds.Bottom + 2, Bounds.Width + 80, 14), centre);
        }
    }
}
