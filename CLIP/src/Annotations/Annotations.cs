// ReSharper disable once CheckNamespace
namespace CLIP.Annotations
{
  /// <summary>
  /// Indicates that the value of the marked element can never be null.
  /// </summary>
  [System.AttributeUsage(
    System.AttributeTargets.Method | System.AttributeTargets.Parameter | System.AttributeTargets.Property |
    System.AttributeTargets.Delegate | System.AttributeTargets.Field | System.AttributeTargets.Event |
    System.AttributeTargets.Class | System.AttributeTargets.Interface | System.AttributeTargets.GenericParameter)]
  public sealed class NotNullAttribute : System.Attribute { }

  /// <summary>
  /// Indicates that the value of the marked element could be null sometimes.
  /// </summary>
  [System.AttributeUsage(
    System.AttributeTargets.Method | System.AttributeTargets.Parameter | System.AttributeTargets.Property |
    System.AttributeTargets.Delegate | System.AttributeTargets.Field | System.AttributeTargets.Event |
    System.AttributeTargets.Class | System.AttributeTargets.Interface | System.AttributeTargets.GenericParameter)]
  public sealed class CanBeNullAttribute : System.Attribute { }

  /// <summary>
  /// Marks a method that raises INotifyPropertyChanged.PropertyChanged for the property it is given.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Method)]
  public sealed class NotifyPropertyChangedInvocatorAttribute : System.Attribute { }

  [System.AttributeUsage(System.AttributeTargets.Class)]
  public sealed class XamlItemsControlAttribute : System.Attribute { }


  /// <summary>
  /// Goes on the property of an items control that names the binding used for each item.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Property)]
  public sealed class XamlItemBindingOfItemsControlAttribute : System.Attribute { }


  /// <summary>
  /// Goes on the property of an items control that names the style used for each item.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Property)]
  public sealed class XamlItemStyleOfItemsControlAttribute : System.Attribute { }


  /// <summary>
  /// XAML attached dependency property can be marked by the attribute to indicate that the default binding mode is one way.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Property | System.AttributeTargets.Field)]
  public sealed class XamlOneWayBindingModeByDefaultAttribute : System.Attribute { }


  /// <summary>
  /// XAML attached dependency property can be marked by the attribute to indicate that the default binding mode is two way.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Property | System.AttributeTargets.Field)]
  public sealed class XamlTwoWayBindingModeByDefaultAttribute : System.Attribute { }


  /// <summary>
  /// <para>ASP.NET attribute that's applied to web form control fields so they can be discovered by build tools and designers.</para>
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
  public sealed class AspChildControlTypeAttribute : System.Attribute
  {
    /// <summary>
    /// Neither argument is checked. [NotNull] only informs analysis, so a null is stored exactly as
    /// given.
    /// </summary>
    public AspChildControlTypeAttribute([NotNull] string tagName, [NotNull] System.Type controlType)
    {
      TagName = tagName;
      ControlType = controlType;
    }

    [NotNull]
    public string TagName { get; }

    [NotNull]
    public System.Type ControlType { get; }
  }


  /// <summary>
  /// <para>ASP.NET attribute that's applied to web form control fields so they can be discovered by build tools and designers.</para>
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Property)]
  public sealed class AspDataFieldAttribute : System.Attribute { }

  /// <summary>
  /// <para>ASP.NET attribute that's applied to web form control fields so they can be discovered by build tools and designers.</para>
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Property)]
  public sealed class AspDataFieldsAttribute : System.Attribute { }

  /// <summary>
  /// <para>ASP.NET attribute that's applied to web form control fields so they can be discovered by build tools and designers.</para>
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Property)]
  public sealed class AspMethodPropertyAttribute : System.Attribute { }

  /// <summary>
  /// <para>ASP.NET attribute that's applied to web form control fields so they can be discovered by build tools and designers.</para>
  /// <para>Indicates that a web form element is required to have the specified HTML attribute.</para>
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
  public sealed class AspRequiredAttributeAttribute : System.Attribute
  {
    /// <summary>
    /// AllowMultiple lets a class carry one of these per required HTML attribute name.
    /// </summary>
    public AspRequiredAttributeAttribute([NotNull] string attribute) => Attribute = attribute;
    [NotNull]
    public string Attribute { get; }
  }

  /// <summary>
  /// <para>ASP.NET attribute that's applied to web form control fields so they can be discovered by build tools and designers.</para>
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Property)]
  public sealed class AspTypePropertyAttribute : System.Attribute
  {
    public bool CreateConstructorReferences { get; }

    /// <summary>
    /// The flag is fixed when the attribute is built, because the property has no setter.
    /// </summary>
    public AspTypePropertyAttribute(bool createConstructorReferences) => CreateConstructorReferences = createConstructorReferences;
  }

  /// <summary>
  /// This sits at assembly level and can repeat, so one assembly can list several namespaces.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorImportNamespaceAttribute : System.Attribute
  {
    public RazorImportNamespaceAttribute([NotNull] string name) => Name = name;
    [NotNull]
    public string Name { get; }
  }
  
  /// <summary>
  /// This sits at assembly level and can repeat, one directive string per instance.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorDirectiveAttribute : System.Attribute
  {
    public RazorDirectiveAttribute([NotNull] string directive) => Directive = directive;
    [NotNull]
    public string Directive { get; }
  }
  
  /// <summary>
  /// These markers take no arguments and only tag a method, property or parameter for analysis.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Method)]
  public sealed class RazorHelperCommonAttribute : System.Attribute { }
  
  [System.AttributeUsage(System.AttributeTargets.Property)]
  public sealed class RazorLayoutAttribute : System.Attribute { }
  
  [System.AttributeUsage(System.AttributeTargets.Method)]
  public sealed class RazorWriteLiteralMethodAttribute : System.Attribute { }
  
  [System.AttributeUsage(System.AttributeTargets.Method)]
  public sealed class RazorWriteMethodAttribute : System.Attribute { }
  
  [System.AttributeUsage(System.AttributeTargets.Parameter)]
  public sealed class RazorWriteMethodParameterAttribute : System.Attribute { }

  /// <summary>
  /// The [RouteTemplate] attribute defines the ASP.NET route template string to be used by ReSharper to resolve routeValues.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Property | System.AttributeTargets.Field | System.AttributeTargets.Parameter)]
  public sealed class RouteTemplateAttribute : System.Attribute { }
  
  /// <summary>
  /// Defines a specific ASP.NET route template parameter constraint.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Class)]
  public sealed class RouteParameterConstraintAttribute : System.Attribute
  {
    /// <summary>
    /// The name of the parameter constraint.
    /// </summary>
    [NotNull]
    public string ConstraintName { get; }
  
    /// <summary>
    /// The type that the constraint value needs to be parsed to. 
    /// </summary>
    [CanBeNull]
    public System.Type ProposedType { get; set; }
    
    /// <summary>
    /// Only the constraint name is required. ProposedType is optional and may be given as a named
    /// argument.
    /// </summary>
    public RouteParameterConstraintAttribute([NotNull] string constraintName) 
      => ConstraintName = constraintName;
  }
}
