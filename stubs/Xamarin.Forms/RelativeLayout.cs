// Stand-in for Xamarin.Forms' RelativeLayout: its children with the constraints that would place them (a constant, or
// computed from the layout or another view); ConstraintExpression gives them in XAML. Constraints are kept and can be
// computed, nothing is placed.
using System;
using System.Collections.Generic;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    public class RelativeLayout : Layout<View>
    {
        public static readonly BindableProperty XConstraintProperty = BindableProperty.CreateAttached("XConstraint", typeof(Constraint), typeof(RelativeLayout), null);
        public static readonly BindableProperty YConstraintProperty = BindableProperty.CreateAttached("YConstraint", typeof(Constraint), typeof(RelativeLayout), null);
        public static readonly BindableProperty WidthConstraintProperty = BindableProperty.CreateAttached("WidthConstraint", typeof(Constraint), typeof(RelativeLayout), null);
        public static readonly BindableProperty HeightConstraintProperty = BindableProperty.CreateAttached("HeightConstraint", typeof(Constraint), typeof(RelativeLayout), null);

        public RelativeLayout()
        {
            Children = new RelativeChildren(this);
        }

        public new IRelativeList<View> Children { get => (IRelativeList<View>)base.Children; private set => base.Children = value; }

        public static Constraint GetXConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(XConstraintProperty);

        public static void SetXConstraint(BindableObject bindable, Constraint value) => bindable.SetValue(XConstraintProperty, value);

        public static Constraint GetYConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(YConstraintProperty);

        public static void SetYConstraint(BindableObject bindable, Constraint value) => bindable.SetValue(YConstraintProperty, value);

        public static Constraint GetWidthConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(WidthConstraintProperty);

        public static void SetWidthConstraint(BindableObject bindable, Constraint value) => bindable.SetValue(WidthConstraintProperty, value);

        public static Constraint GetHeightConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(HeightConstraintProperty);

        public static void SetHeightConstraint(BindableObject bindable, Constraint value) => bindable.SetValue(HeightConstraintProperty, value);

        private sealed class RelativeChildren : ElementList<View>, IRelativeList<View>
        {
            public RelativeChildren(RelativeLayout layout) : base(layout)
            {
            }

            public void Add(View view, Constraint xConstraint = null, Constraint yConstraint = null, Constraint widthConstraint = null, Constraint heightConstraint = null)
            {
                SetXConstraint(view, xConstraint);
                SetYConstraint(view, yConstraint);
                SetWidthConstraint(view, widthConstraint);
                SetHeightConstraint(view, heightConstraint);
                base.Add(view);
            }
        }
    }

    public interface IRelativeList<T> : IList<T> where T : View
    {
        void Add(View view, Constraint xConstraint = null, Constraint yConstraint = null, Constraint widthConstraint = null, Constraint heightConstraint = null);
    }

    /// <summary>A value computed from the relative layout (a constant is one that ignores it).</summary>
    [TypeConverter(typeof(ConstraintTypeConverter))]
    public sealed class Constraint
    {
        private readonly Func<RelativeLayout, double> measure;

        private Constraint(Func<RelativeLayout, double> measure)
        {
            this.measure = measure;
        }

        public static Constraint Constant(double size) => new Constraint(_ => size);

        public static Constraint RelativeToParent(Func<RelativeLayout, double> measure) => new Constraint(measure);

        public static Constraint RelativeToView(View view, Func<RelativeLayout, View, double> measure) => new Constraint(layout => measure(layout, view));

        public double Compute(RelativeLayout layout) => measure(layout);
    }

    public sealed class ConstraintTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => Constraint.Constant(Numbers.Parse(value)[0]);
    }

    public enum ConstraintType { RelativeToParent, RelativeToView, Constant }

    /// <summary>{ConstraintExpression Type=RelativeToParent, Property=Width, Factor=0.5, Constant=10}.</summary>
    public sealed class ConstraintExpression : IMarkupExtension<Constraint>
    {
        public double Constant { get; set; }

        public string ElementName { get; set; }

        /// <summary>
        /// Starts at 0 here, while Forms' ConstraintExpression starts at 1. So without Factor the
        /// relative constraint gives only Constant: Width 300 with Constant 10 gives 10 here, 310
        /// in Forms.
        /// </summary>
        public double Factor { get; set; }

        public string Property { get; set; }

        public ConstraintType Type { get; set; }

        public Constraint ProvideValue(IServiceProvider serviceProvider)
        {
            switch (Type)
            {
                case ConstraintType.Constant:
                    return Constraint.Constant(Constant);
                case ConstraintType.RelativeToParent:
                    return Constraint.RelativeToParent(layout => Read(layout) * Factor + Constant);
                default:
                    var references = (IReferenceProvider)serviceProvider?.GetService(typeof(IReferenceProvider));
                    var view = references?.FindByName(ElementName) as View;
                    return Constraint.RelativeToView(view, (layout, v) => Read(v) * Factor + Constant);
            }
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);

        /// <summary>
        /// With no Property this reads 0, leaving just Constant; Forms gives no constraint (null)
        /// when Property is empty.
        /// </summary>
        private double Read(VisualElement element)
            => Property == null || element == null ? 0 : Convert.ToDouble(element.GetType().GetProperty(Property)?.GetValue(element) ?? 0d);
    }
}
