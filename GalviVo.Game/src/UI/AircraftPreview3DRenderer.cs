/*
 * Draws a rotatable 3D preview of the current aircraft design inside an IMGUI rectangle by
 * rendering hidden scene objects into an offscreen texture. On first use it builds a hidden root
 * with a model node, a disabled camera and two directional lights, all tied to one layer. It also
 * creates six materials and hands them, with the model node, to AircraftPreviewModuleFactory,
 * whose Build returns the layout used to frame the camera. Each Draw rebuilds only when a text
 * signature of the inputs changes, applies the drag rotation, and renders only on repaint events.
 * Draw reads Event.current, so it must run inside OnGUI; Dispose destroys everything, and a later
 * Draw recreates it.
 */
using System.Globalization;
using UnityEngine;
using GalviVo.Core.Airframes;

namespace GalviVo.Game.UI
{
    /// <summary>Low-fidelity real-time preview for the aircraft design table.</summary>
    public sealed class AircraftPreview3DRenderer : System.IDisposable
    {
        /// <summary>
        /// The culling masks of the camera and both lights include only this layer, and the factory
        /// receives it too, so the preview sees and lights just objects on that layer.
        /// </summary>
        private const int PreviewLayer = 31;
        /// <summary>
        /// Degrees of rotation per pixel of drag: a 10-pixel horizontal drag turns the model 4.8
        /// degrees.
        /// </summary>
        private const float RotationSensitivity = 0.48f;
        private static readonly Quaternion DefaultModelRotation = Quaternion.Euler(6f, -12f, 0f);

        private GameObject _root;
        private Transform _modelRoot;
        private Camera _camera;
        private Light _keyLight;
        private Light _fillLight;
        private RenderTexture _renderTexture;
        private AircraftPreviewModuleFactory _moduleFactory;
        private Material _fuselageMaterial;
        private Material _wingMaterial;
        private Material _engineMaterial;
        private Material _accentMaterial;
        private Material _darkMaterial;
        private Material _glassMaterial;
        private AircraftPreviewLayout _layout;
        /// <summary>
        /// Starts empty while every real signature contains separators, so the first Draw always
        /// builds the model.
        /// </summary>
        private string _lastSignature = string.Empty;
        private Quaternion _modelRotation = DefaultModelRotation;

        internal Quaternion ModelRotation => _modelRotation;

        /// <summary>
        /// Returns false without drawing when the rect is under 16 pixels in either dimension, or
        /// when setup did not produce the camera, texture, model node and factory; otherwise it
        /// returns true.
        /// </summary>
        public bool Draw(
            Rect rect,
            AirframeParameters parameters,
            GalviVo.Core.Engines.EngineType engineType,
            double bypassRatio,
            bool showPassengerWindows = true)
        {
            if (rect.width < 16f || rect.height < 16f)
            {
                return false;
            }

            EnsureInitialized((int)rect.width, (int)rect.height);
            if (_camera is null || _renderTexture is null || _modelRoot is null || _moduleFactory == null)
            {
                return false;
            }

            // Rotation input is handled before the button and ignores presses inside the button's
            // rect, so the button still gets its clicks.
            Rect resetButtonRect = GetResetButtonRect(rect);
            HandleRotationInput(rect, resetButtonRect);

            string signature = $"{BuildSignature(parameters, engineType, bypassRatio)}|{showPassengerWindows}";
            if (!string.Equals(signature, _lastSignature, System.StringComparison.Ordinal))
            {
                // Recolours the shared materials before the factory builds with them.
                UpdateMaterialPalette(parameters.MaterialType);
                _layout = _moduleFactory.Build(parameters, engineType, bypassRatio, showPassengerWindows);
                _lastSignature = signature;
            }

            // Applied on every call, not only on rebuild, so the rotation set by drag input
            // reaches the model before the next repaint renders it.
            _modelRoot.localRotation = _modelRotation;
            ConfigureCamera();

            // The camera is disabled, so this manual Render is the only time it draws; layout and
            // input events skip it.
            if (Event.current.type == EventType.Repaint)
            {
                _camera.targetTexture = _renderTexture;
                _camera.Render();
                GUI.DrawTexture(rect, _renderTexture, ScaleMode.StretchToFill, false);
                DrawRotationHint(rect);
            }

            // Drawn after the texture so it sits on top; the reset changes only the stored
            // rotation, which the next Draw call applies.
            if (GUI.Button(resetButtonRect, "Reset view"))
            {
                ResetView();
            }

            return true;
        }

        /// <summary>
        /// Each field is checked before it is destroyed and then nulled, so a second call does
        /// nothing, and a later Draw rebuilds everything through EnsureInitialized.
        /// </summary>
        public void Dispose()
        {
            _moduleFactory?.Dispose();
            _moduleFactory = null;

            if (_renderTexture != null)
            {
                Object.DestroyImmediate(_renderTexture);
                _renderTexture = null;
            }

            DestroyMaterial(ref _fuselageMaterial);
            DestroyMaterial(ref _wingMaterial);
            DestroyMaterial(ref _engineMaterial);
            DestroyMaterial(ref _accentMaterial);
            DestroyMaterial(ref _darkMaterial);
            DestroyMaterial(ref _glassMaterial);

            if (_root != null)
            {
                // Destroying the root also destroys its children, the model node, camera and
                // lights, so those references only need clearing.
                Object.DestroyImmediate(_root);
                _root = null;
                _modelRoot = null;
                _camera = null;
                _keyLight = null;
                _fillLight = null;
            }

            _lastSignature = string.Empty;
            _modelRotation = DefaultModelRotation;
        }

        /// <summary>
        /// Scene objects, materials and the factory are created only while no root exists; the
        /// render texture is checked on every call.
        /// </summary>
        private void EnsureInitialized(int width, int height)
        {
            if (_root == null)
            {
                // HideAndDontSave keeps these objects out of the hierarchy and out of saved
                // scenes, and alive across scene loads, which is why Dispose must destroy them
                // explicitly.
                _root = new GameObject("WT03_AircraftPreview3DRoot")
                {
                    hideFlags = HideFlags.HideAndDontSave,
                };

                GameObject modelObject = new GameObject("ModularAircraft")
                {
                    hideFlags = HideFlags.HideAndDontSave,
                };
                modelObject.transform.SetParent(_root.transform, false);
                _modelRoot = modelObject.transform;

                GameObject cameraObject = new GameObject("PreviewCamera")
                {
                    hideFlags = HideFlags.HideAndDontSave,
                };
                cameraObject.transform.SetParent(_root.transform, false);
                _camera = cameraObject.AddComponent<Camera>();
                _camera.clearFlags = CameraClearFlags.SolidColor;
                _camera.backgroundColor = new Color(0.025f, 0.063f, 0.09f, 1f);
                _camera.fieldOfView = 31f;
                _camera.nearClipPlane = 0.05f;
                _camera.farClipPlane = 100f;
                _camera.cullingMask = 1 << PreviewLayer;
                _camera.enabled = false;
                _camera.allowHDR = true;

                _keyLight = CreateDirectionalLight(
                    "PreviewKeyLight",
                    new Color(0.92f, 0.97f, 1f, 1f),
                    1.25f,
                    Quaternion.Euler(34f, 136f, 0f));
                _fillLight = CreateDirectionalLight(
                    "PreviewFillLight",
                    new Color(0.28f, 0.58f, 0.94f, 1f),
                    0.56f,
                    Quaternion.Euler(318f, 302f, 0f));
                InitializeMaterials();
                // The factory is created only when every material exists. Otherwise it stays null,
                // and each later Draw returns false until Dispose clears the root.
                if (_modelRoot != null
                    && _fuselageMaterial != null
                    && _wingMaterial != null
                    && _engineMaterial != null
                    && _accentMaterial != null
                    && _darkMaterial != null
                    && _glassMaterial != null)
                {
                    _moduleFactory = new AircraftPreviewModuleFactory(
                        _modelRoot,
                        PreviewLayer,
                        _fuselageMaterial,
                        _wingMaterial,
                        _engineMaterial,
                        _accentMaterial,
                        _darkMaterial,
                        _glassMaterial);
                }
            }

            // Runs on every Draw, so a resized rect resizes the texture.
            EnsureRenderTexture(width, height);
        }

        private Light CreateDirectionalLight(string name, Color color, float intensity, Quaternion rotation)
        {
            GameObject lightObject = new GameObject(name)
            {
                hideFlags = HideFlags.HideAndDontSave,
            };
            lightObject.transform.SetParent(_root.transform, false);

            Light light = lightObject.AddComponent<Light>();
            light.type = LightType.Directional;
            light.intensity = intensity;
            light.color = color;
            light.transform.rotation = rotation;
            light.cullingMask = 1 << PreviewLayer;
            return light;
        }

        private void InitializeMaterials()
        {
            _fuselageMaterial = CreateMaterial(new Color(0.74f, 0.81f, 0.9f, 1f), 0.38f, 0.54f);
            _wingMaterial = CreateMaterial(new Color(0.62f, 0.72f, 0.84f, 1f), 0.3f, 0.52f);
            _engineMaterial = CreateMaterial(new Color(0.46f, 0.52f, 0.6f, 1f), 0.62f, 0.56f);
            _accentMaterial = CreateMaterial(new Color(0.08f, 0.42f, 0.78f, 1f), 0.24f, 0.55f);
            _darkMaterial = CreateMaterial(new Color(0.035f, 0.052f, 0.069f, 1f), 0.16f, 0.28f);
            _glassMaterial = CreateMaterial(new Color(0.055f, 0.18f, 0.28f, 1f), 0.34f, 0.82f);
        }

        /// <summary>
        /// Only the fuselage and wing colours change. Aluminum and unknown types use the same
        /// values InitializeMaterials set, so switching back restores the originals.
        /// </summary>
        private void UpdateMaterialPalette(MaterialType materialType)
        {
            if (_fuselageMaterial == null || _wingMaterial == null)
            {
                return;
            }

            Color skinColor = materialType switch
            {
                MaterialType.WoodFabric => new Color(0.72f, 0.53f, 0.32f, 1f),
                MaterialType.Aluminum => new Color(0.74f, 0.81f, 0.9f, 1f),
                MaterialType.Composite => new Color(0.63f, 0.61f, 0.76f, 1f),
                _ => new Color(0.74f, 0.81f, 0.9f, 1f),
            };
            Color wingColor = materialType == MaterialType.WoodFabric
                ? new Color(0.58f, 0.39f, 0.23f, 1f)
                : new Color(0.62f, 0.72f, 0.84f, 1f);

            SetMaterialColor(_fuselageMaterial, skinColor);
            SetMaterialColor(_wingMaterial, wingColor);
        }

        private void EnsureRenderTexture(int width, int height)
        {
            // Clamping keeps each side between 128 and 2048 pixels: a 100 × 20 rect gets a 128 ×
            // 128 texture, which DrawTexture stretches to fit.
            int targetWidth = Mathf.Clamp(width, 128, 2048);
            int targetHeight = Mathf.Clamp(height, 128, 2048);
            // An existing texture of the same clamped size is kept, so redrawing at a steady size
            // allocates nothing.
            if (_renderTexture != null && _renderTexture.width == targetWidth && _renderTexture.height == targetHeight)
            {
                return;
            }

            if (_renderTexture != null)
            {
                Object.DestroyImmediate(_renderTexture);
                _renderTexture = null;
            }

            _renderTexture = new RenderTexture(targetWidth, targetHeight, 24, RenderTextureFormat.ARGB32)
            {
                antiAliasing = 4,
                hideFlags = HideFlags.HideAndDontSave,
            };
            _renderTexture.Create();
        }

        private void ConfigureCamera()
        {
            if (_camera == null)
            {
                return;
            }

            // Frames the model by the larger of its scaled length and span, never less than 6.8. A
            // length of 4.4 and a span of 3.36 give 6.38 and 3.76, so 6.8 is used and the camera
            // sits at (3.4, 1.904, -6.8).
            float modelSpan = Mathf.Max(6.8f, Mathf.Max(_layout.FuselageLength * 1.45f, _layout.Span * 1.12f));
            // The far plane grows past 100 only when the model span exceeds about 33.3.
            _camera.farClipPlane = Mathf.Max(100f, modelSpan * 3f);
            _camera.transform.position = new Vector3(modelSpan * 0.5f, modelSpan * 0.28f, -modelSpan);
            _camera.transform.LookAt(new Vector3(0f, 0.05f, 0f));
        }

        private void HandleRotationInput(Rect rect, Rect resetRect)
        {
            Event currentEvent = Event.current;
            // The ID is hashed from a fixed string, and this call happens on every event, which
            // keeps the ID the same across events so the drag can match it.
            int controlId = GUIUtility.GetControlID("WT03AircraftPreviewRotation".GetHashCode(), FocusType.Passive, rect);

            switch (currentEvent.GetTypeForControl(controlId))
            {
                case EventType.MouseDown:
                    // Only a left-button press inside the preview and outside the reset button
                    // starts a drag.
                    if (currentEvent.button != 0 || !rect.Contains(currentEvent.mousePosition) || resetRect.Contains(currentEvent.mousePosition))
                    {
                        return;
                    }

                    // Taking hotControl sends the following drag and release events to this
                    // control even after the pointer leaves the rect.
                    GUIUtility.hotControl = controlId;
                    currentEvent.Use();
                    break;

                case EventType.MouseDrag:
                    if (GUIUtility.hotControl != controlId)
                    {
                        return;
                    }

                    RotateBy(currentEvent.delta);
                    currentEvent.Use();
                    break;

                case EventType.MouseUp:
                    if (GUIUtility.hotControl == controlId)
                    {
                        GUIUtility.hotControl = 0;
                        currentEvent.Use();
                    }
                    break;
            }
        }

        /// <summary>
        /// Pre-multiplying applies each new turn about the parent's fixed axes rather than the
        /// model's own. Horizontal drag turns the model around up, and vertical drag turns it
        /// around the forward (z) axis. Normalising stops repeated products from drifting off unit
        /// length.
        /// </summary>
        internal void RotateBy(Vector2 mouseDelta)
        {
            Quaternion yawRotation = Quaternion.AngleAxis(-mouseDelta.x * RotationSensitivity, Vector3.up);
            Quaternion pitchRotation = Quaternion.AngleAxis(-mouseDelta.y * RotationSensitivity, Vector3.forward);
            _modelRotation = (yawRotation * pitchRotation * _modelRotation).normalized;
        }

        internal void ResetView()
        {
            _modelRotation = DefaultModelRotation;
        }

        /// <summary>
        /// Sits in the bottom-left corner, 8 pixels in from the left and bottom edges.
        /// </summary>
        private static Rect GetResetButtonRect(Rect rect)
        {
            return new Rect(rect.x + 8f, rect.yMax - 30f, 96f, 22f);
        }

        private static void DrawRotationHint(Rect rect)
        {
            // Places the label at the bottom right, then restores GUI.color so later IMGUI drawing
            // keeps its tint.
            Rect hintRect = new Rect(rect.xMax - 132f, rect.yMax - 27f, 124f, 20f);
            Color previousColor = GUI.color;
            GUI.color = new Color(0.82f, 0.9f, 1f, 0.78f);
            GUI.Label(hintRect, "Drag to rotate");
            GUI.color = previousColor;
        }

        /// <summary>
        /// Numbers use invariant culture and fixed decimals, so separators never vary by locale.
        /// Changes below the rounding step, such as an aspect ratio going from 9.001 to 9.004, both
        /// "9.00", do not trigger a rebuild.
        /// </summary>
        private static string BuildSignature(
            AirframeParameters parameters,
            GalviVo.Core.Engines.EngineType engineType,
            double bypassRatio)
        {
            return string.Join(
                "|",
                parameters.EngineCount,
                parameters.MaterialType,
                parameters.StructureType,
                parameters.WingPosition,
                parameters.WingShape,
                parameters.TailType,
                parameters.LandingGearType,
                parameters.CrewCount,
                parameters.WingAspectRatio.ToString("0.00", CultureInfo.InvariantCulture),
                parameters.WingAreaSquareMeters.ToString("0.00", CultureInfo.InvariantCulture),
                parameters.FuelAmountLiters.ToString("0.0", CultureInfo.InvariantCulture),
                parameters.EngineCowling.ToString("0.00", CultureInfo.InvariantCulture),
                engineType,
                bypassRatio.ToString("0.00", CultureInfo.InvariantCulture));
        }

        private static Material CreateMaterial(Color color, float metallic, float smoothness)
        {
            // Tries the built-in Standard shader, then URP Lit, then a legacy diffuse shader, so a
            // shader can be found under either render pipeline.
            Shader standardShader = Shader.Find("Standard")
                ?? Shader.Find("Universal Render Pipeline/Lit")
                ?? Shader.Find("Legacy Shaders/Diffuse");
            Material material = new Material(standardShader)
            {
                hideFlags = HideFlags.HideAndDontSave,
            };
            ConfigureOpaque(material);
            SetMaterialColor(material, color);
            // Each property is set only if the chosen shader has it; smoothness goes to both
            // _Glossiness and _Smoothness because Standard and URP name it differently.
            if (material.HasProperty("_Metallic"))
            {
                material.SetFloat("_Metallic", metallic);
            }

            if (material.HasProperty("_Glossiness"))
            {
                material.SetFloat("_Glossiness", smoothness);
            }

            if (material.HasProperty("_Smoothness"))
            {
                material.SetFloat("_Smoothness", smoothness);
            }

            return material;
        }

        /// <summary>
        /// Puts whichever shader was found into opaque mode. It sets _Mode for Standard and
        /// _Surface for URP, turns depth writes on and alpha keywords off, and uses a render queue
        /// of -1 so the shader's own queue applies.
        /// </summary>
        private static void ConfigureOpaque(Material material)
        {
            if (material.HasProperty("_Mode"))
            {
                material.SetFloat("_Mode", 0f);
            }

            if (material.HasProperty("_Surface"))
            {
                material.SetFloat("_Surface", 0f);
            }

            if (material.HasProperty("_ZWrite"))
            {
                material.SetFloat("_ZWrite", 1f);
            }

            material.DisableKeyword("_ALPHATEST_ON");
            material.DisableKeyword("_ALPHABLEND_ON");
            material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            material.DisableKeyword("_SURFACE_TYPE_TRANSPARENT");
            material.renderQueue = -1;
        }

        private static void SetMaterialColor(Material material, Color color)
        {
            // URP's _BaseColor takes priority; _Color is the fallback for Standard and legacy
            // shaders, and a shader with neither keeps its colour.
            if (material.HasProperty("_BaseColor"))
            {
                material.SetColor("_BaseColor", color);
                return;
            }

            if (material.HasProperty("_Color"))
            {
                material.color = color;
            }
        }

        /// <summary>
        /// Takes the field by ref so Dispose can destroy and clear it in one call.
        /// </summary>
        private static void DestroyMaterial(ref Material material)
        {
            if (material != null)
            {
                Object.DestroyImmediate(material);
                material = null;
            }
        }
    }
}
