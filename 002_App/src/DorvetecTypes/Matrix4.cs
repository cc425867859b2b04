using System;

namespace DorvetecTypes
{
    /// <summary>
    /// A 4x4 transform in row-major order, applied to column vectors: m03, m13 and m23 hold the
    /// translation.
    /// </summary>
    internal struct Matrix4
    {
        public double m00, m01, m02, m03;
        public double m10, m11, m12, m13;
        public double m20, m21, m22, m23;
        public double m30, m31, m32, m33;

        /// <summary>
        /// A struct field: reading it yields a copy, so changing that copy never alters IDENTITY.
        /// </summary>
        public static readonly Matrix4 IDENTITY = new Matrix4(
            1.0, 0.0, 0.0, 0.0,
            0.0, 1.0, 0.0, 0.0,
            0.0, 0.0, 1.0, 0.0,
            0.0, 0.0, 0.0, 1.0);

        private Matrix4(
            double m00, double m01, double m02, double m03,
            double m10, double m11, double m12, double m13,
            double m20, double m21, double m22, double m23,
            double m30, double m31, double m32, double m33)
        {
            this.m00 = m00; this.m01 = m01; this.m02 = m02; this.m03 = m03;
            this.m10 = m10; this.m11 = m11; this.m12 = m12; this.m13 = m13;
            this.m20 = m20; this.m21 = m21; this.m22 = m22; this.m23 = m23;
            this.m30 = m30; this.m31 = m31; this.m32 = m32; this.m33 = m33;
        }

        /// <summary>
        /// The rotation of <paramref name="rotation"/>, with no translation.
        /// </summary>
        public Matrix4(Quaternion rotation)
            : this()
        {
            // this() has zeroed every field, so the translation and the bottom row stay 0. A unit
            // quaternion (w 1, x y z 0) gives the identity.
            SetRotation(rotation);
            // SetRotation writes only the upper 3x3, so w must be set here.
            m33 = 1.0;
        }

        /// <summary>
        /// A matrix that moves points by <paramref name="translation"/>.
        /// </summary>
        public static Matrix4 GetTrans(Vector3 translation)
        {
            // Copies IDENTITY; only the translation column changes afterwards.
            Matrix4 matrix = IDENTITY;
            matrix.m03 = translation.x;
            matrix.m13 = translation.y;
            matrix.m23 = translation.z;
            return matrix;
        }

        /// <summary>
        /// Sets this matrix to scale, then rotate, then translate.
        /// </summary>
        public void MakeTransform(Vector3 position, Vector3 scale, Quaternion orientation)
        {
            // Scaling each column of the rotation gives translate(rotate(scale(p))). With no
            // rotation and scale (2, 3, 4), the diagonal is 2, 3, 4.
            SetRotation(orientation);
            m00 *= scale.x; m01 *= scale.y; m02 *= scale.z;
            m10 *= scale.x; m11 *= scale.y; m12 *= scale.z;
            m20 *= scale.x; m21 *= scale.y; m22 *= scale.z;
            m03 = position.x;
            m13 = position.y;
            m23 = position.z;
            // Resets the bottom row, which SetRotation leaves untouched, so the result stays
            // affine.
            m30 = 0.0; m31 = 0.0; m32 = 0.0; m33 = 1.0;
        }

        /// <summary>
        /// Expects a unit quaternion; otherwise the result is not a pure rotation. The t values are
        /// doubled products, so txy is 2xy.
        /// </summary>
        private void SetRotation(Quaternion q)
        {
            double tx = q.x + q.x;
            double ty = q.y + q.y;
            double tz = q.z + q.z;
            double twx = tx * q.w;
            double twy = ty * q.w;
            double twz = tz * q.w;
            double txx = tx * q.x;
            double txy = ty * q.x;
            double txz = tz * q.x;
            double tyy = ty * q.y;
            double tyz = tz * q.y;
            double tzz = tz * q.z;
            m00 = 1.0 - (tyy + tzz); m01 = txy - twz; m02 = txz + twy;
            m10 = txy + twz; m11 = 1.0 - (txx + tzz); m12 = tyz - twx;
            m20 = txz - twy; m21 = tyz + twx; m22 = 1.0 - (txx + tyy);
        }

        /// <summary>
        /// The inverse transform; a singular matrix gives non-finite values.
        /// </summary>
        public Matrix4 Inverse()
        {
            // 2x2 minors of rows 2 and 3, used for the cofactors of rows 0 and 1.
            double v0 = m20 * m31 - m21 * m30;
            double v1 = m20 * m32 - m22 * m30;
            double v2 = m20 * m33 - m23 * m30;
            double v3 = m21 * m32 - m22 * m31;
            double v4 = m21 * m33 - m23 * m31;
            double v5 = m22 * m33 - m23 * m32;

            double t00 = +(v5 * m11 - v4 * m12 + v3 * m13);
            double t10 = -(v5 * m10 - v2 * m12 + v1 * m13);
            double t20 = +(v4 * m10 - v2 * m11 + v0 * m13);
            double t30 = -(v3 * m10 - v1 * m11 + v0 * m12);

            // The determinant, by expansion along row 0. A determinant of zero gives infinite or
            // NaN entries.
            double invDet = 1.0 / (t00 * m00 + t10 * m01 + t20 * m02 + t30 * m03);

            double d00 = t00 * invDet;
            double d10 = t10 * invDet;
            double d20 = t20 * invDet;
            double d30 = t30 * invDet;

            double d01 = -(v5 * m01 - v4 * m02 + v3 * m03) * invDet;
            double d11 = +(v5 * m00 - v2 * m02 + v1 * m03) * invDet;
            double d21 = -(v4 * m00 - v2 * m01 + v0 * m03) * invDet;
            double d31 = +(v3 * m00 - v1 * m01 + v0 * m02) * invDet;

            // Minors of rows 1 and 3 now, for the cofactors of row 2.
            v0 = m10 * m31 - m11 * m30;
            v1 = m10 * m32 - m12 * m30;
            v2 = m10 * m33 - m13 * m30;
            v3 = m11 * m32 - m12 * m31;
            v4 = m11 * m33 - m13 * m31;
            v5 = m12 * m33 - m13 * m32;

            double d02 = +(v5 * m01 - v4 * m02 + v3 * m03) * invDet;
            double d12 = -(v5 * m00 - v2 * m02 + v1 * m03) * invDet;
            double d22 = +(v4 * m00 - v2 * m01 + v0 * m03) * invDet;
            double d32 = -(v3 * m00 - v1 * m01 + v0 * m02) * invDet;

            // Minors of rows 1 and 2, written with the rows swapped, for the cofactors of row 3.
            v0 = m21 * m10 - m20 * m11;
            v1 = m22 * m10 - m20 * m12;
            v2 = m23 * m10 - m20 * m13;
            v3 = m22 * m11 - m21 * m12;
            v4 = m23 * m11 - m21 * m13;
            v5 = m23 * m12 - m22 * m13;

            double d03 = -(v5 * m01 - v4 * m02 + v3 * m03) * invDet;
            double d13 = +(v5 * m00 - v2 * m02 + v1 * m03) * invDet;
            double d23 = -(v4 * m00 - v2 * m01 + v0 * m03) * invDet;
            double d33 = +(v3 * m00 - v1 * m01 + v0 * m02) * invDet;

            return new Matrix4(
                d00, d01, d02, d03,
                d10, d11, d12, d13,
                d20, d21, d22, d23,
                d30, d31, d32, d33);
        }

        /// <summary>
        /// Transforming a column vector by a * b applies b first, then a.
        /// </summary>
        public static Matrix4 operator *(Matrix4 a, Matrix4 b)
        {
            return new Matrix4(
                a.m00 * b.m00 + a.m01 * b.m10 + a.m02 * b.m20 + a.m03 * b.m30,
                a.m00 * b.m01 + a.m01 * b.m11 + a.m02 * b.m21 + a.m03 * b.m31,
                a.m00 * b.m02 + a.m01 * b.m12 + a.m02 * b.m22 + a.m03 * b.m32,
                a.m00 * b.m03 + a.m01 * b.m13 + a.m02 * b.m23 + a.m03 * b.m33,
                a.m10 * b.m00 + a.m11 * b.m10 + a.m12 * b.m20 + a.m13 * b.m30,
                a.m10 * b.m01 + a.m11 * b.m11 + a.m12 * b.m21 + a.m13 * b.m31,
                a.m10 * b.m02 + a.m11 * b.m12 + a.m12 * b.m22 + a.m13 * b.m32,
                a.m10 * b.m03 + a.m11 * b.m13 + a.m12 * b.m23 + a.m13 * b.m33,
                a.m20 * b.m00 + a.m21 * b.m10 + a.m22 * b.m20 + a.m23 * b.m30,
                a.m20 * b.m01 + a.m21 * b.m11 + a.m22 * b.m21 + a.m23 * b.m31,
                a.m20 * b.m02 + a.m21 * b.m12 + a.m22 * b.m22 + a.m23 * b.m32,
                a.m20 * b.m03 + a.m21 * b.m13 + a.m22 * b.m23 + a.m23 * b.m33,
                a.m30 * b.m00 + a.m31 * b.m10 + a.m32 * b.m20 + a.m33 * b.m30,
                a.m30 * b.m01 + a.m31 * b.m11 + a.m32 * b.m21 + a.m33 * b.m31,
                a.m30 * b.m02 + a.m31 * b.m12 + a.m32 * b.m22 + a.m33 * b.m32,
                a.m30 * b.m03 + a.m31 * b.m13 + a.m32 * b.m23 + a.m33 * b.m33);
        }

        /// <summary>
        /// Transforms a point, dividing by w when the bottom row is not (0, 0, 0, 1).
        /// </summary>
        public static Vector3 operator *(Matrix4 m, Vector3 v)
        {
            // w is 1 for an affine matrix, so the divide leaves the point unchanged.
            double w = m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33;
            // A w of 0 is treated as 1, so there is no division by zero. A bottom row of (0, 0, 0,
            // 2) halves every coordinate.
            double inverseW = w != 0.0 ? 1.0 / w : 1.0;
            return new Vector3(
                (m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03) * inverseW,
                (m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13) * inverseW,
                (m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23) * inverseW);
        }

        /// <summary>
        /// No divide by w: the homogeneous result is returned whole.
        /// </summary>
        public static Vector4 operator *(Matrix4 m, Vector4 v)
        {
            return new Vector4(
                m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * v.w,
                m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * v.w,
                m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * v.w,
                m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);
        }
    }
}
