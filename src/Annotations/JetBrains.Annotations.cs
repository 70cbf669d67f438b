using System;

namespace DiskStat.Annotations
{
    /// <summary>
    /// Every member has an explicit value, so reordering the members changes none of them.
    /// </summary>
    public enum AssertionConditionType
    {
        IS_TRUE = 0,
        IS_FALSE = 1,
        IS_NULL = 2,
        IS_NOT_NULL = 3
    }

    /// <summary>
    /// Method behavior.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>
        /// Method does not use or modify content of the collection.
        /// </summary>
        None = 0,
        /// <summary>
        /// Method only reads content of the collection but does not modify it.
        /// </summary>
        Read = 1,
        /// <summary>
        /// Method can change the content of the collection but does not add new elements.
        /// </summary>
        ModifyExistingContent = 2,
        /// <summary>
        /// Method can add new elements to the collection.
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4
    }

    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default names members declared after it, which C# allows. Its value is 1 | 2 | 4 = 7, so
        /// it never includes the 8 flag.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        /// <summary>
        /// 1 | 2 = 3, both Itself and Members.
        /// </summary>
        WithMembers = Itself | Members
    }
}
