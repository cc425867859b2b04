using System;

namespace DorvetecTypes
{
    /// <summary>
    /// The pose of one bone relative to its parent: position, orientation and scale.
    /// </summary>
    internal struct SkeletonBonePosition
    {
        public Vector3 Position;
        public Quaternion Orientation;
        public Vector3 Scale;

        /// <summary>
        /// Scale, then rotate, then translate, as one matrix.
        /// </summary>
        public Matrix4 ToMatrixTransform()
        {
            Matrix4 matrix = new Matrix4();
            matrix.MakeTransform(Position, Scale, Orientation);
            return matrix;
        }

        /// <summary>
        /// Splits a transform without shear back into position, orientation and scale.
        /// </summary>
        public static SkeletonBonePosition FromMatrixTransform(Matrix4 matrix)
        {
            Vector3 column0 = new Vector3(matrix.m00, matrix.m10, matrix.m20);
            Vector3 column1 = new Vector3(matrix.m01, matrix.m11, matrix.m21);
            Vector3 column2 = new Vector3(matrix.m02, matrix.m12, matrix.m22);
            Vector3 scale = new Vector3(column0.Length, column1.Length, column2.Length);
            // A mirrored transform keeps a proper rotation by giving x a negative scale.
            if (column0.CrossProduct(column1).DotProduct(column2) < 0.0)
            {
                scale.x = -scale.x;
            }
            double r00 = scale.x != 0.0 ? matrix.m00 / scale.x : 1.0;
            double r10 = scale.x != 0.0 ? matrix.m10 / scale.x : 0.0;
            double r20 = scale.x != 0.0 ? matrix.m20 / scale.x : 0.0;
            double r01 = scale.y != 0.0 ? matrix.m01 / scale.y : 0.0;
            double r11 = scale.y != 0.0 ? matrix.m11 / scale.y : 1.0;
            double r21 = scale.y != 0.0 ? matrix.m21 / scale.y : 0.0;
            double r02 = scale.z != 0.0 ? matrix.m02 / scale.z : 0.0;
            double r12 = scale.z != 0.0 ? matrix.m12 / scale.z : 0.0;
            double r22 = scale.z != 0.0 ? matrix.m22 / scale.z : 1.0;
            Quaternion orientation;
            double trace = r00 + r11 + r22;
            if (trace > 0.0)
            {
                double root = Math.Sqrt(trace + 1.0);
                double half = 0.5 / root;
                orientation = new Quaternion(0.5 * root, (r21 - r12) * half, (r02 - r20) * half, (r10 - r01) * half);
            }
            else if (r00 >= r11 && r00 >= r22)
            {
                double root = Math.Sqrt(r00 - r11 - r22 + 1.0);
                double half = 0.5 / root;
                orientation = new Quaternion((r21 - r12) * half, 0.5 * root, (r10 + r01) * half, (r20 + r02) * half);
            }
            else if (r11 >= r22)
            {
                double root = Math.Sqrt(r11 - r00 - r22 + 1.0);
                double half = 0.5 / root;
                orientation = new Quaternion((r02 - r20) * half, (r10 + r01) * half, 0.5 * root, (r21 + r12) * half);
            }
            else
            {
                double root = Math.Sqrt(r22 - r00 - r11 + 1.0);
                double half = 0.5 / root;
                orientation = new Quaternion((r10 - r01) * half, (r20 + r02) * half, (r21 + r12) * half, 0.5 * root);
            }
            orientation.Normalise();
            return new SkeletonBonePosition
            {
                Position = new Vector3(matrix.m03, matrix.m13, matrix.m23),
                Orientation = orientation,
                Scale = scale
            };
        }

        /// <summary>
        /// Places <paramref name="local"/>, given relative to <paramref name="parent"/>, in the
        /// parent's space.
        /// </summary>
        public static SkeletonBonePosition operator *(SkeletonBonePosition parent, SkeletonBonePosition local)
        {
            return FromMatrixTransform(parent.ToMatrixTransform() * local.ToMatrixTransform());
        }

        /// <summary>
        /// The inverse of *: the pose <paramref name="global"/> expressed relative to
        /// <paramref name="parent"/>, so parent * (global / parent) gives global again.
        /// </summary>
        public static SkeletonBonePosition operator /(SkeletonBonePosition global, SkeletonBonePosition parent)
        {
            return FromMatrixTransform(parent.ToMatrixTransform().Inverse() * global.ToMatrixTransform());
        }
    }
}
