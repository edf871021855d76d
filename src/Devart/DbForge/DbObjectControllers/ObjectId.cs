/*
 * Wraps an arbitrary value so it can serve as a dictionary or SortedList key. Equality, hashing,
 * text and ordering all delegate to the wrapped value.
 */
using System;

namespace Devart.DbForge.DbObjectControllers
{
    public class ObjectId : IEquatable<ObjectId>, IComparable<ObjectId>
    {
        protected object val;

        public ObjectId(object val)
        {
            this.val = val;
        }

        public override bool Equals(object obj)
        {
            ObjectId op = obj as ObjectId;
            if (op != null)
                return Equals(op);
            // Comparing with a non-ObjectId compares the wrapped value directly, so new
            // ObjectId(5).Equals(5) is true.
            return val.Equals(obj);
        }

        public override int GetHashCode()
        {
            return val.GetHashCode();
        }

        public override string ToString()
        {
            return val.ToString();
        }

        public static bool operator ==(ObjectId op1, ObjectId op2)
        {
            if (Object.ReferenceEquals(op1, op2))
                return true;

            // This is reached only when exactly one side is null; a null left side returns false,
            // and otherwise Equals handles a null right side.
            if ((object)op1 == null)
                return false;

            return op1.Equals(op2);
        }

        public static bool operator !=(ObjectId op1, ObjectId op2)
        {
            return !(op1 == op2);
        }

        public bool Equals(ObjectId other)
        {
            if ((object)other == null)
                return false;
            return val.Equals(other.val);
        }

        public int CompareTo(ObjectId other)
        {
            // The wrapped value must implement IComparable, or this cast throws; SortedList in
            // DependencySorter.Sort relies on it.
            return ((IComparable)val).CompareTo(other.val);
        }
    }
}
