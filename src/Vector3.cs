using System;

#region Vector3

/// <summary>
/// Holds three float components: X, Y and Z.
/// </summary>
[System.Reflection.DefaultMemberAttribute("Item")]
public class Vector3
{
    #region Private fields

    /// <summary>
    /// X component.
    /// </summary>
    private float mX;
    /// <summary>
    /// Y component.
    /// </summary>
    private float mY;
    /// <summary>
    /// Z component.
    /// </summary>
    private float mZ;
    #endregion

    #region Public accessors

    /// <summary>
    /// Gets the X component.
    /// </summary>
    public float GetX()
    {
        return this.mX;
    }

    /// <summary>
    /// Sets the X component.
    /// </summary>
    public void SetX(float value)
    {
        this.mX = value;
    }

    /// <summary>
    /// Gets the Y component.
    /// </summary>
    public float GetY()
    {
        return this.mY;
    }

    /// <summary>
    /// Sets the Y component.
    /// </summary>
    public void SetY(float value)
    {
        this.mY = value;
    }

    /// <summary>
    /// Gets the Z component.
    /// </summary>
    public float GetZ()
    {
        return this.mZ;
    }

    /// <summary>
    /// Sets the Z component.
    /// </summary>
    public void SetZ(float value)
    {
        this.mZ = value;
    }

    /// <summary>
    /// The length of this vector in R3.
    /// </summary>
    public float Length()
    {
        // Squares are summed in float before the square root, so very large components can
        // overflow to infinity.
        return (float)Math.Sqrt((this.GetX() * this.GetX()) + (this.GetY() * this.GetY()) + (this.GetZ() * this.GetZ()));
    }

    /// <summary>
    /// The angle of this vector in the XY plane, in radians, measured from the X axis.
    /// </summary>
    public float Angle()
    {
        // Z is ignored; the result lies in (-pi, pi], and a zero vector gives 0.
        return (float)Math.Atan2(GetY(), GetX());
    }

    #endregion

    #region public constructor

    /// <summary>
    /// Default (empty) constructor. All coordinate values will be
    /// set to zero.
    /// </summary>
    public Vector3()
    {
    }

    /// <summary>
    /// A constructor which uses Z equals zero. This is a constructor for plane X, Y coordinates.
    /// </summary>
    /// <param name="X">X-coordinate</param>
    /// <param name="Y">Y-coordinate</param>
    public Vector3(float X, float Y) : this()
    {
        this.mX = X;
        this.mY = Y;
        this.mZ = 0f;
    }
    /// <summary>
    /// A constructor with supplied X, Y and Z coordinates.
    /// </summary>
    /// <param name="X">X-coordinate</param>
    /// <param name="Y">Y-coordinate</param>
    /// <param name="Z">Z-coordinate</param>
    public Vector3(float X, float Y, float Z) : this()
    {
        this.mX = X;
        this.mY = Y;
        this.mZ = Z;
    }
    /// <summary>
    /// A constructor with the coordinates supplied as an array. The
    /// sequence is {X, Y, Z}.
    /// </summary>
    /// <param name="Coords">An array containing {X, Y, Z}</param>
    public Vector3(float[] Coords) : this()
    {
        // The array must hold at least three elements; a null array or a shorter one throws when
        // read, and any elements past index 2 are ignored.
        mX = Coords[0];
        mY = Coords[1];
        mZ = Coords[2];
    }
    /// <summary>
    /// Copy constructor - creates a copy of the supplied Vector3 instance.
    /// </summary>
    /// <param name="inXYZ">Instance to copy.</param>
    public Vector3(Vector3 inXYZ) : this()
    {
        // Copies the three values at construction, so later changes to the source instance do not
        // reach this one.
        mX = inXYZ.GetX();
        mY = inXYZ.GetY();
        mZ = inXYZ.GetZ();
    }

    #endregion

    #region public static functions

    /// <summary>
    /// Flips the signs of all components of the supplied vector.
    /// </summary>
    public static Vector3 Negate(Vector3 inXYZ)
    {
        // A null input yields null instead of throwing, so callers must check the result.
        if (inXYZ == null) { return null; }
        return new Vector3(-inXYZ.GetX(), -inXYZ.GetY(), -inXYZ.GetZ());
    }
    /// <summary>
    /// Flips the signs of all components of the supplied vector.
    /// </summary>
    public static Vector3 op_UnaryNegation(Vector3 inXYZ)
    {
        // Named like the compiled unary minus operator; it only forwards to Negate, with the same
        // null rule.
        if (inXYZ == null) { return null; }
        return Negate(inXYZ);
    }
    #endregion

    #region Item

    /// <summary>
    /// Gets the component X, Y or Z by index 0, 1 or 2.
    /// </summary>
    public float GetComponent(byte index)
    {
        // The index is a byte, so negative values cannot occur; anything above 2 throws.
        switch (index)
        {
            case 0:
                return this.GetX();
            case 1:
                return this.GetY();
            case 2:
                return this.GetZ();
            default:
                throw new ArgumentException(Localizer2.GetLocalizedString("1956"));
        }
    }

    /// <summary>
    /// Sets the component X, Y or Z by index 0, 1 or 2.
    /// </summary>
    public void SetComponent(byte index, float value)
    {
        // Uses the same index rule as GetComponent, so both throw on the same out-of-range values.
        switch (index)
        {
            case 0:
                this.SetX(value);
                break;
            case 1:
                this.SetY(value);
                break;
            case 2:
                this.SetZ(value);
                break;
            default:
                throw new ArgumentException(Localizer2.GetLocalizedString("1956"));
        }
    }

    #endregion
}

#endregion
