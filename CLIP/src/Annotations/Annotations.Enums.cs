using System;

// ReSharper disable CheckNamespace
// ReSharper disable UnusedMember.Global
// ReSharper disable UnusedAutoPropertyAccessor.Global
// ReSharper disable IntroduceOptionalParameters.Global
// ReSharper disable MemberCanBeProtected.Global
// ReSharper disable InconsistentNaming

namespace CLIP.Annotations
{
    /// <summary>
    /// Indicates the action of asserting something
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        /// Indicates that assertion method checks is the value true
        /// </summary>
        IS_TRUE = 0,
        /// <summary>
        /// Indicates that assertion method checks is the value false
        /// </summary>
        IS_FALSE = 1,
        /// <summary>
        /// Indicates that assertion method checks is the value null
        /// </summary>
        IS_NULL = 2,
        /// <summary>
        /// Indicates that assertion method checks is the value not null
        /// </summary>
        IS_NOT_NULL = 3,
    }

    /// <summary>
    /// Indicates the reason of implicit use
    /// </summary>
    // ReSharper disable once InconsistentNaming
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Defined before its members, which is allowed because enum members may refer to each
        /// other by name; the value is 1|2|4 = 7.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary>
        /// Only entity marked with attribute considered used
        /// </summary>
        Access = 1,
        /// <summary>
        /// Indicates implicit assignment to a member
        /// </summary>
        Assign = 2,
        /// <summary>
        /// Indicates implicit instantiation of a type with fixed constructor signature.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>
        /// Has no summary, unlike the other flags; 8 sits outside Default.
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }

    /// <summary>
    /// Flags over read and write access to a collection.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>
        /// No information for collection access
        /// </summary>
        None = 0,
        /// <summary>
        /// Method does not change collection content.
        /// </summary>
        Read = 1,
        /// <summary>
        /// Method only changes internal state of collection like incrementing some counter of collection modifications.
        /// </summary>
        ModifyExistingContent = 2,
        /// <summary>
        /// Method add\remove\replace items in collection
        /// </summary>
        UpdatedContent = 6,
    }
    /// <summary>
    /// Specify which entities are considered to be accessed via annotated symbol
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default equals Itself, which is 1.
        /// </summary>
        Default = Itself,
        /// <summary>
        /// Only the marked entity itself will be considered as used
        /// </summary>
        Itself = 1,
        /// <summary>
        /// Symbol members will be considered as used,
        /// </summary>
        Members = 2,
        /// <summary>
        /// Inheritors and overriders will be considered as used
        /// </summary>
        WithInheritors = 4,
        /// <summary>
        /// The marked entity and its members will be considered as used
        /// </summary>
        WithMembers = Itself | Members
    }

}
