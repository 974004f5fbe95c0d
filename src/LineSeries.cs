/*
 * Keeps a profile's distance and elevation lists, finds the elevation range and last value on
 * Load, and projects the points to drawing coordinates. Load or CopyFrom must run first, because
 * ToPoints returns null while the series is not valid. The lists are shared by reference with the
 * source, not copied. scaleRatio rescales distances so the last distance maps to link.float_0.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

class LineSeries
{
    // Fields
    private List<double> distances;
    private List<double> elevations;

    private double maxY;
    private double minY;
    private double lastY;
    private bool isValid;
    private double scaleRatio;
    private ConduitLink link;

    // Methods
    public double GetMaxY()
    {
        return this.maxY;
    } // End Function

    private void SetMaxY(double value)
    {
        this.maxY = value;
    } // End Sub

    public double GetMinY()
    {
        return this.minY;
    } // End Function

    private void SetMinY(double value)
    {
        this.minY = value;
    } // End Sub

    public double GetLastY()
    {
        return this.lastY;
    } // End Function

    private void SetLastY(double value)
    {
        this.lastY = value;
    } // End Sub

    public bool GetIsValid()
    {
        return this.isValid;
    } // End Function

    private void SetIsValid(bool value)
    {
        this.isValid = value;
    } // End Sub

    public LineSeries(ConduitLink link)
    {
        this.link = link;
    } // End Sub

    internal void Load(ProfileLine profile)
    {
        this.distances = profile.distances;
        this.elevations = profile.elevations;
        // At least two points and matching counts are required; otherwise only isValid is cleared,
        // and earlier min, max and last values stay.
        if ((((this.distances != null) && (this.elevations != null)) && ((this.distances.Count > 1) && (this.distances.Count == this.elevations.Count))))
        {
            double num;
            this.SetIsValid(true);
            // Min and max are seeded from the first elevation, so the loop starts at index 1; the
            // do-while is safe because Count is above 1.
            this.SetMaxY(num = this.elevations[0]);
            this.SetMinY(num);
            int index = 1;
            do
            {
                if (this.GetMinY() > this.elevations[index])
                {
                    this.SetMinY(this.elevations[index]);
                }
                if (this.GetMaxY() < this.elevations[index])
                {
                    this.SetMaxY(this.elevations[index]);
                }
                index++;
            }
            while (index < this.elevations.Count);
            // With float_0 = 100 and a last distance of 50 the ratio is 2, so distance 25 becomes
            // 50 before scaleX applies.
            this.scaleRatio = ((double)this.link.float_0) / this.distances[this.distances.Count - 1];
            this.SetLastY(this.elevations[this.elevations.Count - 1]);
        }
        else
        {
            this.SetIsValid(false);
        }
    } // End Sub

    internal void CopyFrom(LineSeries other)
    {
        // Lists are shared by reference; lastY and link are not taken from the other series.
        this.distances = other.distances;
        this.elevations = other.elevations;
        this.SetIsValid(other.GetIsValid());
        this.SetMaxY(other.GetMaxY());
        this.SetMinY(other.GetMinY());
        this.scaleRatio = other.scaleRatio;
    } // End Sub

    internal PointF[] ToPoints(float originX, float scaleX, float originY, float topValue, float scaleY, PointF origin, out float topY)
    {
        // topY starts at origin.Y and is lowered to the smallest y produced, the highest point on
        // screen.
        topY = origin.Y;
        if (!this.GetIsValid())
        {
            return null;
        }
        PointF[] points = new PointF[this.distances.Count];
        for (int i = 0; i < this.distances.Count; i++)
        {
            float x = (float)((double)originX + (this.distances[i] * ((double)scaleX) * this.scaleRatio));
            // Screen y grows downward; with originY 10, topValue 100, elevation 90 and scaleY 2, y
            // = 10 + 10·2 = 30.
            float y = (float)(((double)originY) + ((((double)topValue) - this.elevations[i]) * ((double)scaleY)));
            points[i] = new PointF(x, y);
            if (y < topY)
            {
                topY = y;
            }
        }
        return points;
    } // End Function
} // End Class
