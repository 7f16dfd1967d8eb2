// Stand-in for XNA 4.0's avatar types (Microsoft.Xna.Framework.GamerServices, in the Avatar assembly):
// descriptions are random bytes with a body type, a gamer's own avatar cannot be read (the description comes
// back invalid), and the renderer has a 71-bone skeleton and bind pose but draws nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Avatar types of the guide that keep only their shape: descriptions are byte arrays whose
    /// validity is judged by length alone, and every renderer shares one skeleton and bind pose
    /// built once in the static constructor, so nothing is ever loaded.
    /// </summary>
    public enum AvatarBodyType { Female, Male }

    public enum AvatarRendererState { Ready }

    public enum AvatarEye { Angry, Confused, Happy, Laughing, LookLeft, LookRight, LookUp, Neutral, Sad, Shocked, Yawning }

    public enum AvatarEyebrow { Angry, Confused, Neutral, Raised, Sad }

    public enum AvatarMouth { Angry, Confused, Happy, Laughing, Neutral, PhoneticFv, Sad, Shocked }

    public struct AvatarExpression
    {
        public AvatarEye LeftEye { get; set; }
        public AvatarEye RightEye { get; set; }
        public AvatarEyebrow LeftEyebrow { get; set; }
        public AvatarEyebrow RightEyebrow { get; set; }
        public AvatarMouth Mouth { get; set; }
    }

    public class AvatarDescription
    {
        const int descriptionSize = 1021;

        readonly byte[] description;

        AvatarDescription(byte[] description, AvatarBodyType bodyType)
        {
            this.description = description;
            BodyType = bodyType;
        }

        internal AvatarBodyType BodyType { get; private set; }

        public bool IsValid
        {
            get { return description.Length == descriptionSize; }
        }

        public static AvatarDescription CreateRandom()
        {
            return CreateRandom(Random.Shared.Next(2) == 0 ? AvatarBodyType.Female : AvatarBodyType.Male);
        }

        public static AvatarDescription CreateRandom(AvatarBodyType bodyType)
        {
            byte[] bytes = new byte[descriptionSize];
            Random.Shared.NextBytes(bytes);
            return new AvatarDescription(bytes, bodyType);
        }

        /// <summary>Reads the gamer's avatar. Profiles here have none, so the description comes back invalid.</summary>
        public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
        {
            if (gamer == null) throw new ArgumentNullException("gamer");
            return AsyncOperation.Completed(new AvatarDescription(new byte[0], AvatarBodyType.Female), null, callback, state);
        }

        public static AvatarDescription EndGetFromGamer(IAsyncResult result)
        {
            return AsyncOperation.End<AvatarDescription>(result);
        }
    }

    public class AvatarRenderer : IDisposable
    {
        const int boneCount = 71;

        static readonly ReadOnlyCollection<int> parentBones;
        static readonly ReadOnlyCollection<Matrix> bindPose;

        // A humanoid skeleton, numbered level by level from the root (whose parent is -1), so each bone's parent comes
        // before it and left and right bones sit side by side. The bind pose holds each bone's offset from its parent, in metres.
        static AvatarRenderer()
        {
            List<int> parents = new List<int>();
            List<Vector3> offsets = new List<Vector3>();
            Func<int, float, float, float, int> bone = (parent, x, y, z) =>
            {
                parents.Add(parent);
                offsets.Add(new Vector3(x, y, z));
                return parents.Count - 1;
            };

            int root = bone(-1, 0, 0, 0);
            int backLower = bone(root, 0, 0.95f, 0);
            int backUpper = bone(backLower, 0, 0.25f, 0);
            int neck = bone(backUpper, 0, 0.25f, 0);
            int head = bone(neck, 0, 0.1f, 0);

            // face
            bone(head, 0, 0.02f, 0.06f);                  // jaw
            for (int side = 1; side >= -1; side -= 2)
            {
                bone(head, 0.035f * side, 0.1f, 0.09f);   // eye
                bone(head, 0.035f * side, 0.13f, 0.1f);   // eyebrow
                bone(head, 0.08f * side, 0.08f, 0);       // ear
                bone(head, 0.05f * side, 0.05f, 0.08f);   // cheek
            }
            bone(head, 0, 0.22f, 0);                      // top of head

            // legs
            for (int side = 1; side >= -1; side -= 2)
            {
                int upperLeg = bone(root, 0.1f * side, 0.9f, 0);
                bone(upperLeg, 0, -0.2f, 0);              // twist
                int lowerLeg = bone(upperLeg, 0, -0.42f, 0);
                int ankle = bone(lowerLeg, 0, -0.42f, 0);
                bone(ankle, 0, -0.05f, 0.1f);             // toes
            }

            // arms and hands
            for (int side = 1; side >= -1; side -= 2)
            {
                int collar = bone(backUpper, 0.05f * side, 0.2f, 0);
                int upperArm = bone(collar, 0.12f * side, 0, 0);
                bone(upperArm, 0.13f * side, 0, 0);       // twist
                int elbow = bone(upperArm, 0.27f * side, 0, 0);
                bone(elbow, 0.2f * side, 0, 0);           // twist
                int wrist = bone(elbow, 0.25f * side, 0, 0);
                for (int finger = 0; finger < 5; finger++)
                {
                    int joint = bone(wrist, (finger == 0 ? 0.02f : 0.08f) * side, 0, finger == 0 ? 0.035f : 0.03f - 0.02f * finger);
                    joint = bone(joint, 0.025f * side, 0, 0);
                    bone(joint, 0.02f * side, 0, 0);
                }
                int held = bone(wrist, 0.06f * side, 0, 0.03f); // held object
                bone(held, 0, 0.1f, 0);
            }

            // number the bones level by level
            List<int> order = new List<int>();
            List<int> level = new List<int> { root };
            while (level.Count > 0)
            {
                order.AddRange(level);
                List<int> next = new List<int>();
                foreach (int b in level)
                    for (int i = 0; i < parents.Count; i++)
                        if (parents[i] == b) next.Add(i);
                level = next;
            }

            if (order.Count != boneCount) throw new InvalidOperationException("The avatar skeleton must have " + boneCount + " bones.");
            int[] parentBoneArray = new int[boneCount];
            Matrix[] bindPoseArray = new Matrix[boneCount];
            for (int i = 0; i < boneCount; i++)
            {
                int b = order[i];
                parentBoneArray[i] = parents[b] == -1 ? -1 : order.IndexOf(parents[b]);
                bindPoseArray[i] = Matrix.CreateTranslation(offsets[b]);
            }
            parentBones = new ReadOnlyCollection<int>(parentBoneArray);
            bindPose = new ReadOnlyCollection<Matrix>(bindPoseArray);
        }

        public AvatarRenderer(AvatarDescription avatarDescription)
            : this(avatarDescription, true)
        {
        }

        /// <summary>
        /// useLoadingEffect is ignored in this stub, unlike XNA, where true shows a loading effect
        /// while the avatar's assets load; the description is only checked for null, and its body
        /// type does not change the skeleton.
        /// </summary>
        public AvatarRenderer(AvatarDescription avatarDescription, bool useLoadingEffect)
        {
            if (avatarDescription == null) throw new ArgumentNullException("avatarDescription");
            World = Matrix.Identity;
            View = Matrix.Identity;
            Projection = Matrix.Identity;
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }

        public ReadOnlyCollection<Matrix> BindPose
        {
            get { return bindPose; }
        }

        public ReadOnlyCollection<int> ParentBones
        {
            get { return parentBones; }
        }

        public AvatarRendererState State
        {
            // Always Ready in this stub, unlike XNA, where a new renderer reports Loading until
            // its assets have loaded.
            get { return AvatarRendererState.Ready; }
        }

        bool disposed;

        /// <summary>Avatars are not drawn.</summary>
        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
            if (disposed) throw new ObjectDisposedException("AvatarRenderer");
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
