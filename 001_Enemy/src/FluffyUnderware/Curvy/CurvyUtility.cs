/*
 * Holds small serializable value types for positions, ranges and sampling settings along a curve.
 * Each type has a Validate method that pulls its fields back into legal bounds.
 * CurvyVectorRelative keeps a position clamped to 0..1 and a direction of +1 or -1. CurvyVector
 * adds MaxDistance, where -1 keeps relative clamping and any other value switches to
 * 0..MaxDistance. CurvyRange clamps a From/To pair so To never sits below From, and
 * CurvyDistribution raises its step, angle and minimum distance to small floors.
 */
namespace FluffyUnderware.Curvy {
    using System;
    using UnityEngine;

    [Serializable]
    public class CurvyVectorRelative
    {
        /// <summary>
        /// Serialized raw field; the copy constructors read and write it directly, so copies skip
        /// validation.
        /// </summary>
        [SerializeField]
        internal float m_Position;
        [SerializeField]
        internal int m_Direction = 1;

        public CurvyVectorRelative()
        {
        }

        public CurvyVectorRelative(CurvyVectorRelative org)
        {
            this.m_Position = org.m_Position;
            this.m_Direction = org.m_Direction;
        }

        /// <summary>
        /// Direction is set before Position. The Position setter validates only on change, so
        /// position 0 is stored without a clamp call, which is fine because 0 is already in range.
        /// </summary>
        public CurvyVectorRelative(float position, int direction)
        {
            this.Direction = direction;
            this.Position = position;
        }

        public float Position
        {
            get
            {
                return this.m_Position;
            }
            set
            {
                // Validate is virtual, so in CurvyVector this same setter clamps to 0..MaxDistance
                // instead of 0..1.
                if (this.m_Position != value)
                {
                    this.m_Position = value;
                    this.Validate();
                }
            }
        }

        public int Direction
        {
            get
            {
                return this.m_Direction;
            }
            set
            {
                // Any positive value becomes 1 and zero or negative becomes -1; for example, 5
                // gives 1 and 0 gives -1.
                if (value != this.m_Direction)
                {
                    if (value > 0)
                    {
                        this.m_Direction = 1;
                    }
                    else
                    {
                        this.m_Direction = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Relative clamp: 1.7 becomes 1 and -0.2 becomes 0.
        /// </summary>
        public virtual void Validate()
        {
            this.m_Position = Mathf.Clamp01(this.m_Position);
        }
    }

    [Serializable]
    public class CurvyVector : CurvyVectorRelative
    {
        /// <summary>
        /// -1 marks relative mode; Validate checks for it with exact equality.
        /// </summary>
        public float MaxDistance;

        public CurvyVector()
        {
            this.MaxDistance = -1f;
        }

        public CurvyVector(CurvyVector org)
        {
            this.MaxDistance = org.MaxDistance;
            this.m_Position = org.m_Position;
            this.m_Direction = org.m_Direction;
        }

        public CurvyVector(float position, int direction) : this(position, direction, -1f)
        {
        }

        /// <summary>
        /// MaxDistance is assigned before Position, so the Position setter already clamps with the
        /// right bound: (12, 1, 10) stores 10.
        /// </summary>
        public CurvyVector(float position, int direction, float maxDistance)
        {
            this.MaxDistance = maxDistance;
            this.Direction = direction;
            this.Position = position;
        }

        /// <summary>
        /// Switches to absolute mode and reclamps the stored position; 0.5 with maxDistance 10
        /// stays 0.5.
        /// </summary>
        public void Absolute(float maxDistance)
        {
            this.MaxDistance = maxDistance;
            this.Validate();
        }

        /// <summary>
        /// Back to relative mode, so a stored position of 7 is clamped to 1.
        /// </summary>
        public void Relative()
        {
            this.MaxDistance = -1f;
            this.Validate();
        }

        public void Validate(float maxDistance)
        {
            this.MaxDistance = maxDistance;
            this.Validate();
        }

        public override void Validate()
        {
            if (this.MaxDistance == -1f)
            {
                base.Validate();
            }
            else
            {
                this.m_Position = Mathf.Clamp(this.m_Position, 0f, this.MaxDistance);
            }
        }
    }

    [Serializable]
    public class CurvyRange
    {
        /// <summary>
        /// Relative and NonLinear ranges are clamped to 0..1, while Absolute ranges have To capped
        /// by MaxDistance.
        /// </summary>
        public RangeMode Mode;
        public float From;
        public float To;
        /// <summary>
        /// Only read by Validate in Absolute mode; Validate(float) sets it right before clamping.
        /// </summary>
        public float MaxDistance;

        public CurvyRange()
        {
            this.Mode = RangeMode.Relative;
            this.From = 0f;
            this.To = 1f;
        }

        public CurvyRange(RangeMode mode, float from, float to)
        {
            this.Mode = mode;
            this.From = from;
            this.To = to;
        }

        /// <summary>
        /// Never negative after Validate, since To is raised to From.
        /// </summary>
        public float Length
        {
            get
            {
                return (this.To - this.From);
            }
        }

        public static CurvyRange Relative(float from, float to)
        {
            CurvyRange range = new CurvyRange(RangeMode.Relative, from, to);
            range.Validate();
            return range;
        }

        public static CurvyRange Absolute(float from, float to)
        {
            CurvyRange range = new CurvyRange(RangeMode.Absolute, from, to);
            range.Validate();
            return range;
        }

        public static CurvyRange NonLinear(float from, float to)
        {
            CurvyRange range = new CurvyRange(RangeMode.NonLinear, from, to);
            range.Validate();
            return range;
        }

        public void Validate(float maxDistance)
        {
            this.MaxDistance = maxDistance;
            this.Validate();
        }

        /// <summary>
        /// Relative example: From -0.3, To 1.4 becomes 0..1, and From 0.8, To 0.5 ends as 0.8..0.8.
        /// </summary>
        public void Validate()
        {
            if (this.From < 0f)
            {
                this.From = 0f;
            }
            if (this.Mode == RangeMode.Absolute)
            {
                if (this.To > this.MaxDistance)
                {
                    this.To = this.MaxDistance;
                }
            }
            else
            {
                if (this.From > 1f)
                {
                    this.From = 1f;
                }
                if (this.To > 1f)
                {
                    this.To = 1f;
                }
            }
            // Runs after the mode-specific clamps so the range is never reversed; a zero-length
            // range is still allowed.
            if (this.To < this.From)
            {
                this.To = this.From;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            CurvyRange @with = obj as CurvyRange;
            if (@with == null)
            {
                return false;
            }
            return this.Equals(@with);
        }

        /// <summary>
        /// From and To are compared with Mathf.Approximately; MaxDistance is not part of equality.
        /// </summary>
        public bool Equals(CurvyRange with)
        {
            return (((this.Mode == with.Mode) && Mathf.Approximately(this.From, with.From)) && Mathf.Approximately(this.To, with.To));
        }

        public override int GetHashCode()
        {
            // Hash is built from the same three fields that Equals compares.
            return new Triple<RangeMode, float, float>(this.Mode, this.From, this.To).GetHashCode();
        }

        public enum RangeMode
        {
            Relative,
            Absolute,
            NonLinear
        }
    }

    [Serializable]
    public class CurvyDistribution
    {
        public DistributionMode Mode;
        public float Step;
        public float MinDistance;
        public float Angle;

        public CurvyDistribution()
        {
            this.Mode = DistributionMode.Distance;
            this.Step = 1f;
            this.MinDistance = 0.2f;
            this.Angle = 5f;
        }

        /// <summary>
        /// In the parameter list, angle comes before minDistance, unlike the field order.
        /// </summary>
        public CurvyDistribution(DistributionMode mode, float step, float angle, float minDistance)
        {
            this.Mode = mode;
            this.Step = step;
            this.MinDistance = minDistance;
            this.Angle = angle;
        }

        /// <summary>
        /// Passes angle 0 and minDistance 5; Validate would lift angle 0 to 0.001.
        /// </summary>
        public static CurvyDistribution NonLinear(float step)
        {
            return new CurvyDistribution(DistributionMode.NonLinear, step, 0f, 5f);
        }

        public static CurvyDistribution Distance(float step)
        {
            return new CurvyDistribution(DistributionMode.Distance, step, 0f, 5f);
        }

        /// <summary>
        /// Step -1 is passed for adaptive mode; Validate would raise it to 0.0001.
        /// </summary>
        public static CurvyDistribution Adaptive(float angle, float minDistance)
        {
            return new CurvyDistribution(DistributionMode.Adaptive, -1f, angle, minDistance);
        }

        /// <summary>
        /// Raises each setting to a floor: an Angle near 0 becomes 0.001, a MinDistance below 0.001
        /// becomes 0.001, and a Step below 0.0001 becomes 0.0001.
        /// </summary>
        public void Validate()
        {
            if (Mathf.Approximately(0f, this.Angle))
            {
                this.Angle = 0.001f;
            }
            if (this.MinDistance < 0.001f)
            {
                this.MinDistance = 0.001f;
            }
            if (this.Step < 0.0001f)
            {
                this.Step = 0.0001f;
            }
        }

        public bool Equals(CurvyDistribution with)
        {
            // Compares all four fields, with the three floats compared by Mathf.Approximately.
            return (((((this.Mode == with.Mode) && Mathf.Approximately(this.Step, with.Step)) && Mathf.Approximately(this.MinDistance, with.MinDistance)) && Mathf.Approximately(this.Angle, with.Angle)));
        }

        public override int GetHashCode()
        {
            return new Quadruple<DistributionMode, float, float, float>(this.Mode, this.Step, this.MinDistance, this.Angle).GetHashCode();
        }

        public enum DistributionMode
        {
            NonLinear,
            Distance,
            Adaptive
        }
    }
}
