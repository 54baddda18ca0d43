/*
 * Builds a procedural 3D aircraft preview under a caller-supplied root transform from airframe
 * parameters, an engine type and a bypass ratio. Build tears down the previous preview, derives a
 * layout and resolves an archetype. It then runs the fuselage, wing, tail, engine and landing-gear
 * builders, each placing parts from the layout's fuselage length and radius, span, chord and wing
 * area. Every builder funnels into a small set of geometry helpers (lofts, extruded polygons,
 * canopy shells, Unity primitives and shared meshes), which record the GameObjects, generated
 * meshes and cloned materials they create so Clear and Dispose can destroy them. Optional meshes
 * and materials loaded from Resources at construction replace generated geometry wherever they
 * loaded.
 */
namespace GalviVo.Game.UI
{
    /// <summary>
    /// An instance holds one preview at a time. The three ownership lists are its only mutable
    /// state: Build fills them and Clear empties them, so one factory can be reused for successive
    /// previews. The caller keeps ownership of the root, the layer and the six materials passed in.
    /// </summary>
    internal sealed class AircraftPreviewModuleFactory : System.IDisposable
    {
        /// <summary>
        /// Vertex count of each cross-section ring for lofted bodies and nacelles. It also caps the
        /// passenger-window count per side in BuildPassengerWindows, and is passed to
        /// CreateCylinderPart, which does not use it.
        /// </summary>
        private const int RadialSegments = 18;
        /// <summary>
        /// Vertices per airfoil ring in BuildWingHalf. The same value is reused as the outline
        /// segment count for several rounded panels, as the ring count of small lofts, and as the
        /// blade count of the generated fan when no pack fan mesh loaded.
        /// </summary>
        private const int WingAirfoilSegments = 12;

        /// <summary>
        /// Parent of every part; all positions, rotations and scales set in this class are local to
        /// it.
        /// </summary>
        private readonly UnityEngine.Transform _root;
        /// <summary>
        /// Layer assigned to every created GameObject, both primitive parts and mesh parts.
        /// </summary>
        private readonly int _layer;
        /// <summary>
        /// Caller-owned materials, shared by reference on every renderer and never destroyed here.
        /// The fuselage material's colour is also read to tint cloned pack surfaces.
        /// </summary>
        private readonly UnityEngine.Material _fuselageMaterial;
        private readonly UnityEngine.Material _wingMaterial;
        private readonly UnityEngine.Material _engineMaterial;
        private readonly UnityEngine.Material _accentMaterial;
        private readonly UnityEngine.Material _darkMaterial;
        private readonly UnityEngine.Material _glassMaterial;
        /// <summary>
        /// Pack assets from Resources, any of which may be null. Most uses test for null and build
        /// generated geometry instead. Clear never destroys them because they are never added to
        /// the ownership lists.
        /// </summary>
        private readonly UnityEngine.Mesh _packFuselageV1;
        private readonly UnityEngine.Mesh _packFuselageV2;
        private readonly UnityEngine.Mesh _packFuselageV3;
        private readonly UnityEngine.Mesh _packPropeller;
        private readonly UnityEngine.Mesh _packFan;
        private readonly UnityEngine.Mesh _packWheelLarge;
        private readonly UnityEngine.Mesh _packWheelSmall;
        private readonly UnityEngine.Material _packSurfaceV1;
        private readonly UnityEngine.Material _packSurfaceV2;
        private readonly UnityEngine.Material _packSurfaceV3;
        /// <summary>
        /// Every GameObject created for the current preview, primitive parts and mesh parts alike.
        /// </summary>
        private readonly System.Collections.Generic.List<UnityEngine.GameObject> _parts = new System.Collections.Generic.List<UnityEngine.GameObject>();
        /// <summary>
        /// Meshes this class created itself: generated lofts, panels and deformed fuselage copies.
        /// Resources-loaded meshes are never put here.
        /// </summary>
        private readonly System.Collections.Generic.List<UnityEngine.Mesh> _meshes = new System.Collections.Generic.List<UnityEngine.Mesh>();
        /// <summary>
        /// Material clones made by CreatePackSurfaceMaterial. The caller's materials and the loaded
        /// pack materials are never put here.
        /// </summary>
        private readonly System.Collections.Generic.List<UnityEngine.Material> _ownedMaterials = new System.Collections.Generic.List<UnityEngine.Material>();

        public AircraftPreviewModuleFactory(
            UnityEngine.Transform root,
            int layer,
            UnityEngine.Material fuselageMaterial,
            UnityEngine.Material wingMaterial,
            UnityEngine.Material engineMaterial,
            UnityEngine.Material accentMaterial,
            UnityEngine.Material darkMaterial,
            UnityEngine.Material glassMaterial)
        {
            // Arguments are stored without checks. The pack assets below are loaded once here, not
            // per Build, so later changes to the Resources assets only reach a new factory.
            _root = root;
            _layer = layer;
            _fuselageMaterial = fuselageMaterial;
            _wingMaterial = wingMaterial;
            _engineMaterial = engineMaterial;
            _accentMaterial = accentMaterial;
            _darkMaterial = darkMaterial;
            _glassMaterial = glassMaterial;
            // Resources.Load returns null when no asset of that type exists at the path, and that
            // null is what the builders test to choose generated geometry. Paths are relative to a
            // Resources folder and carry no file extension.
            _packFuselageV1 = UnityEngine.Resources.Load<UnityEngine.Mesh>("WT03/Previews/AircraftModules/PackFuselageV1");
            _packFuselageV2 = UnityEngine.Resources.Load<UnityEngine.Mesh>("WT03/Previews/AircraftModules/PackFuselageV2");
            // If the V3 mesh is absent, this falls back to the unversioned fuselage mesh. Any pack
            // asset that still fails to load stays null, and the builders switch to generated
            // geometry.
            _packFuselageV3 = UnityEngine.Resources.Load<UnityEngine.Mesh>("WT03/Previews/AircraftModules/PackFuselageV3")
                ?? UnityEngine.Resources.Load<UnityEngine.Mesh>("WT03/Previews/AircraftModules/PackFuselage");
            _packPropeller = UnityEngine.Resources.Load<UnityEngine.Mesh>("WT03/Previews/AircraftModules/PackPropeller");
            _packFan = UnityEngine.Resources.Load<UnityEngine.Mesh>("WT03/Previews/AircraftModules/PackFan");
            _packWheelLarge = UnityEngine.Resources.Load<UnityEngine.Mesh>("WT03/Previews/AircraftModules/PackWheelLarge");
            _packWheelSmall = UnityEngine.Resources.Load<UnityEngine.Mesh>("WT03/Previews/AircraftModules/PackWheelSmall");
            // These materials are never assigned to a renderer directly; CreatePackSurfaceMaterial
            // clones and tints one per Build, leaving the loaded asset unchanged.
            _packSurfaceV1 = UnityEngine.Resources.Load<UnityEngine.Material>("WT03/Previews/AircraftModules/PackSurfaceV1");
            _packSurfaceV2 = UnityEngine.Resources.Load<UnityEngine.Material>("WT03/Previews/AircraftModules/PackSurfaceV2");
            _packSurfaceV3 = UnityEngine.Resources.Load<UnityEngine.Material>("WT03/Previews/AircraftModules/PackSurfaceV3");
        }

        /// <summary>
        /// Rebuilds the whole preview and returns the layout the geometry was sized from.
        /// engineType and bypassRatio choose the engine modules and feed the archetype, and
        /// showPassengerWindows chooses between windowed cabin treatment and cargo blanking panels.
        /// </summary>
        public AircraftPreviewLayout Build(
            GalviVo.Core.Airframes.AirframeParameters parameters,
            GalviVo.Core.Engines.EngineType engineType,
            double bypassRatio,
            bool showPassengerWindows = true)
        {
            // Every Build first tears down the previous preview, so calling Build repeatedly never
            // accumulates parts or meshes.
            Clear();

            // The layout is derived before any geometry because archetype resolution and every
            // builder read its fuselage length, radius, span and chord. The same layout object is
            // returned to the caller.
            var layout = AircraftPreviewLayout.From(parameters);
            // Resolved once and passed to the fuselage, wing, tail and gear builders. BuildEngines
            // does not take it and sizes engines from engine type and count alone.
            var archetype = ResolveArchetype(parameters, engineType, layout);
            BuildFuselage(parameters, engineType, layout, archetype, showPassengerWindows);
            BuildWings(parameters, layout, archetype);
            BuildTail(parameters.TailType, layout, archetype);
            // Engines read no wing part built above; BuildEngines recomputes the wing underside
            // from the parameters, so engine placement does not depend on this call order.
            BuildEngines(parameters, engineType, bypassRatio, layout);
            BuildLandingGear(parameters.LandingGearType, layout, archetype);
            return layout;
        }

        /// <summary>
        /// Dispose only clears. It can be called more than once, and nothing marks the factory as
        /// disposed, so a later Build still works.
        /// </summary>
        public void Dispose()
        {
            Clear();
        }

        /// <summary>
        /// Destroys parts first, then generated meshes, then materials this factory instantiated.
        /// Loaded pack assets and the materials passed to the constructor are never destroyed here.
        /// Destroyed entries already compare equal to null under Unity's object equality, so they
        /// are skipped.
        /// </summary>
        public void Clear()
        {
            // Parts are destroyed first so no surviving renderer still refers to a mesh or
            // material when those are destroyed below.
            foreach (var part in _parts)
            {
                if (part != null)
                {
                    // DestroyImmediate removes the object at once rather than at the end of the
                    // frame, so a Build that follows in the same frame starts from an empty root;
                    // it also works outside play mode.
                    UnityEngine.Object.DestroyImmediate(part);
                }
            }

            _parts.Clear();
            foreach (var mesh in _meshes)
            {
                if (mesh != null)
                {
                    // This covers the instantiated copies of pack fuselage meshes, but never the
                    // loaded pack meshes themselves.
                    UnityEngine.Object.DestroyImmediate(mesh);
                }
            }

            _meshes.Clear();
            foreach (var material in _ownedMaterials)
            {
                if (material != null)
                {
                    // Only clones from CreatePackSurfaceMaterial ever reach this list.
                    UnityEngine.Object.DestroyImmediate(material);
                }
            }

            // After this the three lists are empty and the factory is ready for another Build.
            _ownedMaterials.Clear();
        }

        /// <summary>
        /// Checks are ordered from most to least specific. A single engine always gives SingleSeat
        /// regardless of engine type. Up to two piston-family engines give Commuter. Up to two
        /// engines on a fuselage shorter than 5.7 gives Regional. Everything else is Transport; for
        /// example, 2 turbofans on a length 5 fuselage give Regional, while the same design at
        /// length 6 gives Transport.
        /// </summary>
        internal static AircraftPreviewArchetype ResolveArchetype(
            GalviVo.Core.Airframes.AirframeParameters parameters,
            GalviVo.Core.Engines.EngineType engineType,
            AircraftPreviewLayout layout)
        {
            // Only exactly 1 counts here. A count of 0 or below falls through: with a
            // piston-family engine it becomes Commuter, otherwise it passes the ≤ 2 test below and
            // becomes Regional or Transport by length.
            if (parameters.EngineCount == 1)
            {
                return AircraftPreviewArchetype.SingleSeat;
            }

            // Turbojet and Turbofan never give Commuter; a twin jet is decided by fuselage length
            // below.
            if ((engineType == GalviVo.Core.Engines.EngineType.Inline
                || engineType == GalviVo.Core.Engines.EngineType.Piston
                || engineType == GalviVo.Core.Engines.EngineType.V
                || engineType == GalviVo.Core.Engines.EngineType.Radial)
                && parameters.EngineCount <= 2)
            {
                return AircraftPreviewArchetype.Commuter;
            }

            // 5.7 is a strict bound, so exactly 5.7 gives Transport. Three or more engines never
            // reach Regional.
            if (parameters.EngineCount <= 2 && layout.FuselageLength < 5.7f)
            {
                return AircraftPreviewArchetype.Regional;
            }

            // Reached by three or more engines of any type and by twin jets at least 5.7 long.
            return AircraftPreviewArchetype.Transport;
        }

        /// <summary>
        /// Wing engines always come in symmetric pairs and any odd engine is left for the
        /// centreline. The count is clamped to 1..6 first. For example, 5 becomes 4 wing engines, 2
        /// per side at ±0.34 and ±0.70 of the half-span, and 1 gives an empty array.
        /// </summary>
        internal static float[] CalculateWingEngineStations(int engineCount)
        {
            // Out-of-range counts are clamped, not rejected: 0 or a negative count behaves like 1
            // and yields no stations, and 9 behaves like 6.
            var clampedEngineCount = UnityEngine.Mathf.Clamp(engineCount, 1, 6);
            // Subtracting the remainder drops an odd engine: 3 gives 2, 5 gives 4 and 6 stays 6.
            // The explicit case for 1 matches the arithmetic, which would also give 0.
            var wingEngineCount = clampedEngineCount == 1 ? 0 : clampedEngineCount - (clampedEngineCount % 2);
            if (wingEngineCount == 0)
            {
                return System.Array.Empty<float>();
            }

            var enginesPerSide = wingEngineCount / 2;
            var stations = new float[wingEngineCount];
            for (var side = 0; side < 2; side++)
            {
                var sideSign = side == 0 ? -1f : 1f;
                // For 6 engines the result is [-0.24, -0.50, -0.76, 0.24, 0.50, 0.76], so index 0
                // is the inboard left engine and index 3 the inboard right one.
                for (var slot = 0; slot < enginesPerSide; slot++)
                {
                    // The normalised half-span positions: one per side sits at 0.54; two per side
                    // at 0.34 and 0.70; three per side at 0.24, 0.50 and 0.76.
                    var normalized = enginesPerSide switch
                    {
                        1 => 0.54f,
                        2 => 0.34f + (slot * 0.36f),
                        _ => 0.24f + (slot * 0.26f)
                    };

                    // Stations are ordered with all left (negative) entries first, then all right
                    // entries. BuildEngines uses this index as the engine part suffix.
                    stations[(side * enginesPerSide) + slot] = sideSign * normalized;
                }
            }

            return stations;
        }

        /// <summary>
        /// Turbojet maps to the Turbojet module. Turbofans switch to the high-bypass module at a
        /// bypass ratio of 10 or more. Any unlisted engine type, including Piston, falls back to
        /// Inline.
        /// </summary>
        internal static string ResolveEngineModuleName(GalviVo.Core.Engines.EngineType engineType, double bypassRatio)
        {
            // bypassRatio is read only for Turbofan, and a NaN ratio fails the ≥ 10 test and gives
            // the low-bypass module. The returned strings are compared literally in
            // BuildEngineModule, ResolveEngineRadius and the nose builders, so renaming one must
            // be matched in each.
            return engineType switch
            {
                GalviVo.Core.Engines.EngineType.Radial => "Radial",
                GalviVo.Core.Engines.EngineType.V => "V",
                GalviVo.Core.Engines.EngineType.Inline => "Inline",
                GalviVo.Core.Engines.EngineType.Turbojet => "Turbojet",
                GalviVo.Core.Engines.EngineType.Turbofan when bypassRatio >= 10d => "HighBypassTurbofan",
                GalviVo.Core.Engines.EngineType.Turbofan => "LowBypassTurbofan",
                _ => "Inline"
            };
        }

        /// <summary>
        /// Chooses between the SingleSeat loft and a pack-or-fallback fuselage, then adds cockpit
        /// glazing, window treatment and livery. Every non-SingleSeat archetype gets the transport
        /// cockpit; Commuter differs only in canopy height.
        /// </summary>
        private void BuildFuselage(
            GalviVo.Core.Airframes.AirframeParameters parameters,
            GalviVo.Core.Engines.EngineType engineType,
            AircraftPreviewLayout layout,
            AircraftPreviewArchetype archetype,
            bool showPassengerWindows)
        {
            // SingleSeat never uses a pack mesh or surface material and gets no passenger windows
            // or cargo panels, whatever showPassengerWindows says; its livery stripe is always
            // added.
            if (archetype == AircraftPreviewArchetype.SingleSeat)
            {
                BuildSingleSeatFuselage(layout, engineType);
                BuildSingleSeatCanopy(layout, engineType);
                BuildLivery(layout, archetype);
                return;
            }

            // Regional uses V2, Transport uses V1, and anything else (Commuter) uses V3. V3 itself
            // falls back to the unversioned PackFuselage in the constructor.
            var mesh = archetype switch
            {
                AircraftPreviewArchetype.Regional => _packFuselageV2,
                AircraftPreviewArchetype.Transport => _packFuselageV1,
                _ => _packFuselageV3
            };
            var packMaterial = archetype switch
            {
                AircraftPreviewArchetype.Regional => _packSurfaceV2,
                AircraftPreviewArchetype.Transport => _packSurfaceV1,
                _ => _packSurfaceV3
            };
            // The pack surface material already carries windows, so when it is used the separate
            // window, skin and livery panels are skipped below. The SingleSeat test can never fail
            // here because SingleSeat returned earlier.
            var useWindowedPack = packMaterial != null && showPassengerWindows && archetype != AircraftPreviewArchetype.SingleSeat;
            if (mesh != null)
            {
                // The deformed copy is what gets assigned, so the loaded pack mesh stays untouched
                // and is reused on the next Build. The part sits at the root origin with unit
                // scale because the deformation already placed vertices in layout units.
                CreateSharedMeshPart(
                    "Fuselage",
                    CreateStationDeformedFuselage(mesh, layout, archetype),
                    UnityEngine.Vector3.zero,
                    UnityEngine.Vector3.one,
                    UnityEngine.Quaternion.identity,
                    useWindowedPack
                        ? CreatePackSurfaceMaterial(packMaterial)
                        : _fuselageMaterial);
            }
            else
            {
                BuildFallbackFuselage(layout);
            }

            BuildTransportCockpit(layout, archetype);
            // Cargo configurations always get blanking panels over the cabin band, whether the
            // fuselage comes from a pack mesh or the fallback loft.
            if (!showPassengerWindows)
            {
                // With showPassengerWindows false, useWindowedPack is false too, so a cargo build
                // gets the plain fuselage material, these blanking panels and the livery stripe.
                BuildCargoWindowBlankingPanels(layout.FuselageLength, layout.FuselageRadius);
            }
            else if (showPassengerWindows && !useWindowedPack)
            {
                // Reached when windows are wanted but no pack surface material loaded: a skin
                // strip goes on first, then individual glass windows on both sides.
                BuildWindowSkinPanels("SourceWindowSkin", layout.FuselageLength, layout.FuselageRadius);
                BuildPassengerWindows(parameters, layout, archetype);
            }

            if (!useWindowedPack)
            {
                BuildLivery(layout, archetype);
            }
        }

        /// <summary>
        /// Clones the pack material so the tint can be changed without altering the shared asset.
        /// The tint moves a third of the way from white toward the fuselage colour; for example, a
        /// pure red coat gives (1, 0.66, 0.66). URP-style _BaseColor is checked before the legacy
        /// _Color property.
        /// </summary>
        private UnityEngine.Material CreatePackSurfaceMaterial(UnityEngine.Material source)
        {
            // Returning the caller's material adds nothing to _ownedMaterials, so Clear will not
            // destroy it. BuildFuselage never reaches this branch, because useWindowedPack
            // requires a non-null pack material.
            if (source == null)
            {
                return _fuselageMaterial;
            }

            // HideAndDontSave keeps the clone out of saved scenes and the hierarchy; it lives
            // until Clear destroys it through _ownedMaterials.
            var material = new UnityEngine.Material(source) { hideFlags = UnityEngine.HideFlags.HideAndDontSave };
            var coat = ReadMaterialColor(_fuselageMaterial);
            var tintedCoat = UnityEngine.Color.Lerp(UnityEngine.Color.white, coat, 0.34f);
            if (material.HasProperty("_BaseColor"))
            {
                // Only one property is written, so a shader exposing both names gets only
                // _BaseColor tinted.
                material.SetColor("_BaseColor", tintedCoat);
            }
            else if (material.HasProperty("_Color"))
            {
                // material.color is Unity's accessor for the _Color property.
                material.color = tintedCoat;
            }

            _ownedMaterials.Add(material);
            return material;
        }

        /// <summary>
        /// Only the two jet types get the jet body. Piston, Inline, V, Radial and any other type
        /// get the piston body, the same split BuildSingleSeatCanopy and BuildEngines make.
        /// </summary>
        private void BuildSingleSeatFuselage(AircraftPreviewLayout layout, GalviVo.Core.Engines.EngineType engineType)
        {
            if (engineType == GalviVo.Core.Engines.EngineType.Turbojet
                || engineType == GalviVo.Core.Engines.EngineType.Turbofan)
            {
                BuildSingleSeatJetFuselage(layout);
                return;
            }

            BuildSingleSeatPistonFuselage(layout);
        }

        /// <summary>
        /// Lofts seven elliptical stations from the tail tip at −0.5 of length forward to +0.27,
        /// where the separate cowling from BuildSingleSeatPistonNose overlaps it. The third array
        /// is vertical half-height and the fourth lateral half-width. The body is fullest at 0.18
        /// of length, 0.90 R tall by R wide, and its centre height dips up to 0.07 R below the axis
        /// over the rear half. For length 6 and radius 0.5 the widest ring sits at x = 1.08 and
        /// measures 0.45 by 0.5.
        /// </summary>
        private void BuildSingleSeatPistonFuselage(AircraftPreviewLayout layout)
        {
            var fuselageLength = layout.FuselageLength;
            var fuselageRadius = layout.FuselageRadius;
            CreateProfiledLoftPart(
                "Fuselage",
                new[]
                {
                    -fuselageLength * 0.5f,
                    -fuselageLength * 0.44f,
                    -fuselageLength * 0.34f,
                    -fuselageLength * 0.18f,
                    fuselageLength * 0.02f,
                    fuselageLength * 0.18f,
                    fuselageLength * 0.27f
                },
                new[]
                {
                    -fuselageRadius * 0.02f,
                    -fuselageRadius * 0.04f,
                    -fuselageRadius * 0.07f,
                    -fuselageRadius * 0.07f,
                    -fuselageRadius * 0.02f,
                    fuselageRadius * 0.01f,
                    0f
                },
                new[]
                {
                    fuselageRadius * 0.12f,
                    fuselageRadius * 0.34f,
                    fuselageRadius * 0.56f,
                    fuselageRadius * 0.74f,
                    fuselageRadius * 0.84f,
                    fuselageRadius * 0.90f,
                    fuselageRadius * 0.82f
                },
                new[]
                {
                    fuselageRadius * 0.11f,
                    fuselageRadius * 0.32f,
                    fuselageRadius * 0.54f,
                    fuselageRadius * 0.76f,
                    fuselageRadius * 0.94f,
                    fuselageRadius,
                    fuselageRadius * 0.92f
                },
                0f,
                _fuselageMaterial,
                RadialSegments);
        }

        /// <summary>
        /// Nine stations span the full length and end in open rings: 0.36 R tall by 0.34 R wide at
        /// the −X end and 0.58 R by 0.60 R at the +X end. BuildSingleSeatJetFlowPath lofts its
        /// exhaust and intake fairings onto those two ends. The section reaches the full radius at
        /// 0.02 of length.
        /// </summary>
        private void BuildSingleSeatJetFuselage(AircraftPreviewLayout layout)
        {
            var fuselageLength = layout.FuselageLength;
            var fuselageRadius = layout.FuselageRadius;
            CreateProfiledLoftPart(
                "Fuselage",
                new[]
                {
                    -fuselageLength * 0.50f,
                    -fuselageLength * 0.46f,
                    -fuselageLength * 0.38f,
                    -fuselageLength * 0.24f,
                    fuselageLength * 0.02f,
                    fuselageLength * 0.24f,
                    fuselageLength * 0.39f,
                    fuselageLength * 0.47f,
                    fuselageLength * 0.50f
                },
                new[]
                {
                    0f,
                    -fuselageRadius * 0.01f,
                    -fuselageRadius * 0.02f,
                    -fuselageRadius * 0.03f,
                    0f,
                    fuselageRadius * 0.02f,
                    -fuselageRadius * 0.01f,
                    -fuselageRadius * 0.02f,
                    -fuselageRadius * 0.02f
                },
                new[]
                {
                    fuselageRadius * 0.36f,
                    fuselageRadius * 0.47f,
                    fuselageRadius * 0.64f,
                    fuselageRadius * 0.82f,
                    fuselageRadius,
                    fuselageRadius * 0.96f,
                    fuselageRadius * 0.84f,
                    fuselageRadius * 0.67f,
                    fuselageRadius * 0.58f
                },
                new[]
                {
                    fuselageRadius * 0.34f,
                    fuselageRadius * 0.45f,
                    fuselageRadius * 0.63f,
                    fuselageRadius * 0.84f,
                    fuselageRadius,
                    fuselageRadius * 0.98f,
                    fuselageRadius * 0.88f,
                    fuselageRadius * 0.70f,
                    fuselageRadius * 0.60f
                },
                0f,
                _fuselageMaterial,
                RadialSegments);
        }

        /// <summary>
        /// Uses the same property order as CreatePackSurfaceMaterial, so the colour is read from
        /// the property the tint is later written to when both materials share a shader. A shader
        /// with neither property yields white, and the tint then stays white.
        /// </summary>
        private static UnityEngine.Color ReadMaterialColor(UnityEngine.Material material)
        {
            if (material.HasProperty("_BaseColor"))
            {
                return material.GetColor("_BaseColor");
            }

            return material.HasProperty("_Color") ? material.color : UnityEngine.Color.white;
        }

        /// <summary>
        /// Remaps a pack fuselage of any size onto this layout. The source's first 25% of length
        /// becomes the nose fairing, the last 28% becomes the tail fairing, and the middle
        /// stretches over the cabin. Because only the middle stretches, longer fuselages keep nose
        /// and tail proportions. Y and Z are normalised to ±1 and scaled to the layout radius, with
        /// the height slightly squashed.
        /// </summary>
        private UnityEngine.Mesh CreateStationDeformedFuselage(
            UnityEngine.Mesh source,
            AircraftPreviewLayout layout,
            AircraftPreviewArchetype archetype)
        {
            // The instantiated copy is registered in _meshes, so it is destroyed on Clear even
            // though it is later attached through CreateSharedMeshPart.
            var mesh = UnityEngine.Object.Instantiate(source);
            // The name combines the source mesh name and the archetype, so copies made for
            // different archetypes can be told apart.
            mesh.name = $"{source.name}_{archetype}_StationDeformed";
            mesh.hideFlags = UnityEngine.HideFlags.HideAndDontSave;
            // Mesh.vertices returns a copy, so the edits below only take effect when the array is
            // assigned back to the mesh.
            var vertices = mesh.vertices;
            // Bounds are read from the untouched source, so they stay valid while the copy's
            // vertices are overwritten.
            var bounds = source.bounds;
            // Nose length is radius × 3.5 (3.1 for SingleSeat), clamped to 17–27% of fuselage
            // length. For example, length 10 and radius 0.8 give 2.8, which is clamped down to
            // 2.7.
            var noseFairingLength = UnityEngine.Mathf.Clamp(
                layout.FuselageRadius * (archetype == AircraftPreviewArchetype.SingleSeat ? 3.1f : 3.5f),
                layout.FuselageLength * 0.17f,
                layout.FuselageLength * 0.27f);
            // With length 10 and radius 0.8 the second fairing is 0.8 × 2.7 = 2.16, inside its
            // 1.8–3.0 clamp, so it is kept.
            var tailFairingLength = UnityEngine.Mathf.Clamp(
                layout.FuselageRadius * (archetype == AircraftPreviewArchetype.SingleSeat ? 3.2f : 2.7f),
                layout.FuselageLength * 0.18f,
                layout.FuselageLength * 0.30f);
            // With length 10 and radius 0.8, noseStationEnd = −5 + 2.7 = −2.3 and tailStationStart
            // = 5 − 2.16 = 2.84.
            var noseStationEnd = -layout.FuselageLength * 0.5f + noseFairingLength;
            var tailStationStart = layout.FuselageLength * 0.5f - tailFairingLength;
            var localRadiusScale = archetype == AircraftPreviewArchetype.SingleSeat ? 0.78f : 0.88f;
            for (var index = 0; index < vertices.Length; index++)
            {
                // InverseLerp returns 0 when the source bounds have zero extent on an axis, so a
                // flat source collapses onto the nose station rather than dividing by zero.
                var unitX = UnityEngine.Mathf.InverseLerp(bounds.min.x, bounds.max.x, vertices[index].x);
                // Three linear pieces, one per fairing plus the middle band, which covers 0.25 to
                // 0.72 of the source, or 47% of it. With the numbers above, unitX 0.5 falls in the
                // middle band: (0.5 − 0.25) / 0.47 ≈ 0.532, so localX = −2.3 + 5.14 × 0.532 ≈
                // 0.43.
                var localX = unitX <= 0.25f
                    ? UnityEngine.Mathf.Lerp(-layout.FuselageLength * 0.5f, noseStationEnd, unitX / 0.25f)
                    : unitX >= 0.72f
                        ? UnityEngine.Mathf.Lerp(tailStationStart, layout.FuselageLength * 0.5f, (unitX - 0.72f) / (1f - 0.72f))
                        : UnityEngine.Mathf.Lerp(noseStationEnd, tailStationStart, (unitX - 0.25f) / (0.72f - 0.25f));
                // Each axis is normalised separately to the source bounding box, so the
                // cross-section keeps only its proportions: a vertex at the top of the bounds
                // lands at 0.88 R and one at the side at R.
                var unitY = UnityEngine.Mathf.InverseLerp(bounds.min.y, bounds.max.y, vertices[index].y) * 2f - 1f;
                var unitZ = UnityEngine.Mathf.InverseLerp(bounds.min.z, bounds.max.z, vertices[index].z) * 2f - 1f;
                vertices[index] = new UnityEngine.Vector3(
                    localX,
                    unitY * layout.FuselageRadius * localRadiusScale,
                    unitZ * layout.FuselageRadius);
            }

            mesh.vertices = vertices;
            // Normals and tangents are recomputed because the vertices moved; the tangent pass
            // uses the fresh normals, so it must come after RecalculateNormals.
            mesh.RecalculateNormals();
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();
            _meshes.Add(mesh);
            return mesh;
        }

        /// <summary>
        /// Used only when the pack mesh for the archetype did not load. The six stations keep a
        /// full section from −0.28 to +0.24 of length and narrow to 8–12% at the open ends. The
        /// vertical radius is 0.88 R against R laterally, the same squash the deformed pack
        /// fuselage uses.
        /// </summary>
        private void BuildFallbackFuselage(AircraftPreviewLayout layout)
        {
            var length = layout.FuselageLength;
            CreateLoftPart(
                "Fuselage",
                new[] { -length * 0.5f, -length * 0.42f, -length * 0.28f, length * 0.24f, length * 0.39f, length * 0.5f },
                new[] { 0.12f, 0.72f, 1f, 1f, 0.74f, 0.08f },
                new[] { 0.12f, 0.78f, 1f, 1f, 0.76f, 0.08f },
                UnityEngine.Vector3.zero,
                _fuselageMaterial,
                layout.FuselageRadius * 0.88f,
                layout.FuselageRadius,
                RadialSegments);
        }

        /// <summary>
        /// Builds a glazed half-shell on top of the fuselage and two fuselage-coloured sills along
        /// its lower edge. The jet canopy runs from mid-length to 0.30 of length on a base 0.54 R
        /// up. The piston canopy runs from −0.12 to 0.17 of length on a base 0.49 R up, with
        /// slightly lower, narrower sections.
        /// </summary>
        private void BuildSingleSeatCanopy(AircraftPreviewLayout layout, GalviVo.Core.Engines.EngineType engineType)
        {
            var isJetForm = engineType == GalviVo.Core.Engines.EngineType.Turbojet
                || engineType == GalviVo.Core.Engines.EngineType.Turbofan;
            var fuselageLength = layout.FuselageLength;
            var fuselageRadius = layout.FuselageRadius;
            var x = isJetForm
                ? new[]
                {
                    fuselageLength * 0.00f,
                    fuselageLength * 0.035f,
                    fuselageLength * 0.11f,
                    fuselageLength * 0.20f,
                    fuselageLength * 0.27f,
                    fuselageLength * 0.30f
                }
                : new[]
                {
                    -fuselageLength * 0.12f,
                    -fuselageLength * 0.08f,
                    fuselageLength * 0.01f,
                    fuselageLength * 0.09f,
                    fuselageLength * 0.15f,
                    fuselageLength * 0.17f
                };
            var halfWidths = isJetForm
                ? new[]
                {
                    fuselageRadius * 0.10f,
                    fuselageRadius * 0.50f,
                    fuselageRadius * 0.68f,
                    fuselageRadius * 0.66f,
                    fuselageRadius * 0.48f,
                    fuselageRadius * 0.08f
                }
                : new[]
                {
                    fuselageRadius * 0.08f,
                    fuselageRadius * 0.45f,
                    fuselageRadius * 0.60f,
                    fuselageRadius * 0.58f,
                    fuselageRadius * 0.42f,
                    fuselageRadius * 0.06f
                };
            var heights = isJetForm
                ? new[]
                {
                    fuselageRadius * 0.05f,
                    fuselageRadius * 0.50f,
                    fuselageRadius * 0.92f,
                    fuselageRadius * 0.88f,
                    fuselageRadius * 0.58f,
                    fuselageRadius * 0.04f
                }
                : new[]
                {
                    fuselageRadius * 0.04f,
                    fuselageRadius * 0.48f,
                    fuselageRadius * 0.78f,
                    fuselageRadius * 0.80f,
                    fuselageRadius * 0.55f,
                    fuselageRadius * 0.04f
                };
            var baseY = isJetForm
                ? fuselageRadius * 0.54f
                : fuselageRadius * 0.49f;
            CreateProfiledCanopyPart(
                "CockpitCanopy",
                x,
                halfWidths,
                heights,
                baseY,
                _glassMaterial,
                10);

            // For a jet with length 6 the canopy spans x 0 to 1.8, so canopyCenter is 0.9 and each
            // sill is 1.69 long.
            var canopyCenter = (x[0] + x[x.Length - 1]) * 0.5f;
            var canopyLength = x[x.Length - 1] - x[0];
            for (var side = 0; side < 2; side++)
            {
                var sideSign = side == 0 ? -1f : 1f;
                // Each sill is a flat elliptical panel in the X–Y plane, 0.58 R out and 0.13 R
                // tall. Its Z extrusion is centred on that plane, so the side sign only decides
                // the outline's winding, not where the panel sits.
                CreateRoundedPanel(
                    sideSign < 0f ? "CockpitSillLeft" : "CockpitSillRight",
                    new UnityEngine.Vector3(canopyCenter, baseY, sideSign * fuselageRadius * 0.58f),
                    canopyLength * 0.94f,
                    fuselageRadius * 0.13f,
                    sideSign * 0.025f,
                    _fuselageMaterial,
                    WingAirfoilSegments);
            }
        }

        private void BuildTransportCockpit(AircraftPreviewLayout layout, AircraftPreviewArchetype archetype)
        {
            // The glazing length is 16% of fuselage length clamped to 0.72–1.30: length 10 gives
            // 1.6, capped at 1.30, and length 4 gives 0.64, raised to 0.72.
            var noseLength = UnityEngine.Mathf.Clamp(layout.FuselageLength * 0.16f, 0.72f, 1.30f);
            // The canopy is centred at 0.38 of length on the +X side, sits 0.42 R above the axis
            // and reaches 0.72 R to each side. Commuter glazing is 0.46 R tall, the others 0.34 R.
            var noseX = layout.FuselageLength * 0.38f;
            CreateCanopyPart(
                "CockpitCanopy",
                noseX,
                layout.FuselageRadius * 0.42f,
                noseLength,
                layout.FuselageRadius * 0.72f,
                layout.FuselageRadius * (archetype == AircraftPreviewArchetype.Commuter ? 0.46f : 0.34f),
                _glassMaterial);
        }

        private void BuildPassengerWindows(
            GalviVo.Core.Airframes.AirframeParameters parameters,
            AircraftPreviewLayout layout,
            AircraftPreviewArchetype archetype)
        {
            var fuselageLength = layout.FuselageLength;
            var fuselageRadius = layout.FuselageRadius;
            // Transport with 2 crew gives 7 windows per side. A non-Transport with 1 crew gives 3,
            // raised to 4, and 20 crew gives at most 18.
            var desiredWindows = UnityEngine.Mathf.Clamp(
                archetype == AircraftPreviewArchetype.Transport ? parameters.CrewCount + 5 : parameters.CrewCount + 2,
                4,
                RadialSegments);
            var start = fuselageLength * 0.23f;
            var end = -fuselageLength * 0.25f;
            // The window width targets a quarter of each window pitch, clamped to 0.085–0.125. The
            // count runs from crew + 2 (crew + 5 for Transport), clamped to 4–18.
            var width = UnityEngine.Mathf.Clamp(fuselageLength / (desiredWindows * 4f), 0.085f, 0.125f);
            for (var index = 0; index < desiredWindows; index++)
            {
                // Windows are spread evenly from the front at 23% of length back to −25%. The
                // single-window guard never applies because the count is clamped to at least 4.
                var x = UnityEngine.Mathf.Lerp(start, end, desiredWindows == 1 ? 0f : (float)index / (desiredWindows - 1));
                // Left and right windows share one index, so their names differ only by the L or R
                // suffix.
                CreateCabinWindow(index, x, fuselageRadius, -1f, width);
                CreateCabinWindow(index, x, fuselageRadius, 1f, width);
            }
        }

        /// <summary>
        /// Each window is an upright elliptical glass panel, 0.23 R tall, centred 0.18 R above the
        /// axis and 0.985 R out from the centreline. Its thin Z extrusion carries the side sign.
        /// </summary>
        private void CreateCabinWindow(int index, float x, float radius, float side, float width)
        {
            CreateRoundedPanel(
                $"CabinWindow_{index}_{(side < 0f ? "L" : "R")}",
                new UnityEngine.Vector3(x, radius * 0.18f, side * radius * 0.985f),
                width,
                radius * 0.23f,
                side * 0.018f,
                _glassMaterial,
                10);
        }

        /// <summary>
        /// Two overlapping panels make a framed door. A dark panel 0.34 R by 0.72 R sits at 0.99 R
        /// out, and a smaller fuselage-coloured inset, 0.29 R by 0.65 R, sits at 1.002 R, so a dark
        /// rim shows around the inset.
        /// </summary>
        private void BuildCabinDoor(string name, float x, float radius, float side)
        {
            CreateRoundedPanel(
                name + "_" + (side < 0f ? "L" : "R"),
                new UnityEngine.Vector3(x, -radius * 0.02f, side * radius * 0.99f),
                radius * 0.34f,
                radius * 0.72f,
                side * 0.012f,
                _darkMaterial,
                WingAirfoilSegments);
            CreateRoundedPanel(
                name + "Inset_" + (side < 0f ? "L" : "R"),
                new UnityEngine.Vector3(x, -radius * 0.02f, side * radius * 1.002f),
                radius * 0.29f,
                radius * 0.65f,
                side * 0.012f,
                _fuselageMaterial,
                WingAirfoilSegments);
        }

        /// <summary>
        /// One fuselage-coloured strip per side, 0.56 of length long and 0.46 R tall, centred 0.36
        /// R up and 1.025 R out, just aft of mid-length. Its 14 outline segments give it rounded
        /// ends.
        /// </summary>
        private void BuildCargoWindowBlankingPanels(float fuselageLength, float radius)
        {
            for (var side = 0; side < 2; side++)
            {
                var sideSign = side == 0 ? -1f : 1f;
                CreateRoundedPanel(
                    sideSign < 0f ? "CargoWindowBlankLeft" : "CargoWindowBlankRight",
                    new UnityEngine.Vector3(-fuselageLength * 0.01f, radius * 0.36f, sideSign * radius * 1.025f),
                    fuselageLength * 0.56f,
                    radius * 0.46f,
                    sideSign * 0.02f,
                    _fuselageMaterial,
                    14);
            }
        }

        /// <summary>
        /// A similar strip, slightly longer at 0.59 of length, slightly further out at 1.028 R,
        /// with 16 segments. The prefix becomes the part name, followed by _L or _R.
        /// </summary>
        private void BuildWindowSkinPanels(string prefix, float fuselageLength, float radius)
        {
            for (var side = 0; side < 2; side++)
            {
                var sideSign = side == 0 ? -1f : 1f;
                CreateRoundedPanel(
                    prefix + "_" + (sideSign < 0f ? "L" : "R"),
                    new UnityEngine.Vector3(-fuselageLength * 0.015f, radius * 0.36f, sideSign * radius * 1.028f),
                    fuselageLength * 0.59f,
                    radius * 0.46f,
                    sideSign * 0.02f,
                    _fuselageMaterial,
                    16);
            }
        }

        /// <summary>
        /// An accent stripe along each side, 0.20 R below the axis at 0.995 R out. It is 0.52 of
        /// length long on SingleSeat and 0.66 otherwise. Its height is 0.10 R clamped to
        /// 0.035–0.075, so radius 0.5 gives 0.05 and radius 1 gives 0.075.
        /// </summary>
        private void BuildLivery(AircraftPreviewLayout layout, AircraftPreviewArchetype archetype)
        {
            var stripeLength = layout.FuselageLength * (archetype == AircraftPreviewArchetype.SingleSeat ? 0.52f : 0.66f);
            for (var side = 0; side < 2; side++)
            {
                var sideSign = side == 0 ? -1f : 1f;
                CreateRoundedPanel(
                    sideSign < 0f ? "FuselageStripeLeft" : "FuselageStripeRight",
                    new UnityEngine.Vector3(-layout.FuselageLength * 0.015f, -layout.FuselageRadius * 0.20f, sideSign * layout.FuselageRadius * 0.995f),
                    stripeLength,
                    UnityEngine.Mathf.Clamp(layout.FuselageRadius * 0.10f, 0.035f, 0.075f),
                    sideSign * 0.014f,
                    _accentMaterial,
                    14);
            }
        }

        private void BuildWings(
            GalviVo.Core.Airframes.AirframeParameters parameters,
            AircraftPreviewLayout layout,
            AircraftPreviewArchetype archetype)
        {
            // This is the vertical wing-root height. It is passed as the Y argument
            // of BuildWingPair, and the same switch is duplicated in CalculateWingBottomY.
            var rootY = parameters.WingPosition switch
            {
                GalviVo.Core.Airframes.WingPosition.High => layout.FuselageRadius * 0.54f,
                GalviVo.Core.Airframes.WingPosition.Low => -layout.FuselageRadius * 0.50f,
                GalviVo.Core.Airframes.WingPosition.Biplane => -layout.FuselageRadius * 0.16f,
                _ => 0f
            };
            // ResolveMainWingChord reads the same ratio, so the biplane chord split uses the taper
            // the lower wing is drawn with.
            var tipChordRatio = AircraftPreviewLayout.ResolveTipChordRatio(parameters.WingShape);
            // Sweep is the aft shift of the tip chord centre per unit of half-span. A swept wing
            // with half-span 5 moves its tip back 1.15, a delta 2.0, and any other shape 0.175.
            var sweepRatio = parameters.WingShape switch
            {
                GalviVo.Core.Airframes.WingShape.Swept => 0.23f,
                GalviVo.Core.Airframes.WingShape.Delta => 0.40f,
                _ => 0.035f
            };
            var rootChord = ResolveMainWingChord(parameters, layout);
            // The chord centre sits slightly aft of the origin: 4% of root chord for SingleSeat
            // and 8% otherwise.
            var chordCenterX = archetype == AircraftPreviewArchetype.SingleSeat
                ? -rootChord * 0.04f
                : -rootChord * 0.08f;
            // Thickness is 11% of root chord clamped to 0.045–0.22, so a 1.5 chord gives 0.165.
            // CalculateWingBottomY recomputes it the same way.
            var thickness = ResolveWingThickness(rootChord);
            // High wings get slight anhedral and the others dihedral. CalculateWingBottomY repeats
            // these values, and both must change together or engines will hang away from the wing.
            var dihedral = parameters.WingPosition == GalviVo.Core.Airframes.WingPosition.High ? -0.045f : 0.095f;
            var rootOffset = ResolveWingRootOffset(layout);

            BuildWingPair(
                "MainWing",
                chordCenterX,
                rootY,
                rootOffset,
                layout.Span * 0.5f,
                rootChord,
                tipChordRatio,
                sweepRatio,
                thickness,
                dihedral,
                _wingMaterial);
            // Only the main wing gets a root fairing, built at its own root height.
            BuildWingRootFairing("MainWingRootFairing", chordCenterX, rootY, rootChord, thickness, layout.FuselageRadius);

            if (parameters.WingPosition == GalviVo.Core.Airframes.WingPosition.Biplane)
            {
                // The 0.47 span factor and 0.9 chord factor are repeated in ResolveMainWingChord,
                // and the 1.5 R lift matches the strut height in BuildBiplaneStruts. Changing one
                // of them alone breaks the chord split or leaves struts short of the upper wing.
                BuildWingPair(
                    "UpperWing",
                    chordCenterX - rootChord * 0.04f,
                    rootY + (layout.FuselageRadius * 1.5f),
                    ResolveUpperWingRootOffset(layout),
                    layout.Span * 0.47f,
                    rootChord * 0.90f,
                    ResolveUpperWingTipChordRatio(parameters.WingShape),
                    sweepRatio * 0.65f,
                    thickness * 0.88f,
                    0.055f,
                    _wingMaterial);
                BuildBiplaneStruts(layout, rootY);
            }

            if (parameters.HasLeadingEdgeFlaps
                || parameters.FlapType == GalviVo.Core.Airframes.FlapType.Fowler)
            {
                // A thin box spanning 64% of the full span across Z. It sits 43% of root chord
                // ahead of the chord centre and just above the root's upper surface, and it is
                // straight, so it does not follow sweep or dihedral.
                CreateBoxPart(
                    "LeadingEdgeAccent",
                    new UnityEngine.Vector3(chordCenterX + rootChord * 0.43f, rootY + thickness * 0.55f, 0f),
                    new UnityEngine.Vector3(0.055f, 0.025f, layout.Span * 0.64f),
                    UnityEngine.Quaternion.identity,
                    _accentMaterial);
            }
        }

        /// <summary>
        /// For parasol (biplane) layouts the total chord is split between two wings, so the
        /// combined planform matches a single wing of layout.WingChord. The areaFactor is the upper
        /// wing's trapezoid area divided by the lower wing's, with the 0.9 root chord ratio of the
        /// upper wing included. The semi-spans are floored at 0.025 so this never divides by zero.
        /// </summary>
        private static float ResolveMainWingChord(
            GalviVo.Core.Airframes.AirframeParameters parameters,
            AircraftPreviewLayout layout)
        {
            // Every wing position other than Biplane uses the layout chord unchanged.
            if (parameters.WingPosition != GalviVo.Core.Airframes.WingPosition.Biplane)
            {
                return layout.WingChord;
            }

            var wingTipRatio = AircraftPreviewLayout.ResolveTipChordRatio(parameters.WingShape);
            var upperTipRatio = ResolveUpperWingTipChordRatio(parameters.WingShape);
            var rootSemiSpan = UnityEngine.Mathf.Max(0.025f, layout.Span * 0.5f - ResolveWingRootOffset(layout));
            var upperSemiSpan = UnityEngine.Mathf.Max(0.025f, layout.Span * 0.47f - ResolveUpperWingRootOffset(layout));
            // Example with span 10, radius 0.6, chord 1.5 and a lower tip ratio of 0.5, which also
            // makes the upper ratio 0.5: rootSemiSpan = 5 − 0.408 = 4.592, upperSemiSpan = 4.7 −
            // 0.348 = 4.352, and areaFactor = 0.9 × 4.352 / 4.592 ≈ 0.853. The lower root chord is
            // then 1.5 / 1.853 ≈ 0.81.
            var areaFactor = (0.9f * (1f + upperTipRatio) * upperSemiSpan)
                / ((1f + wingTipRatio) * rootSemiSpan);
            return layout.WingChord / (1f + areaFactor);
        }

        /// <summary>
        /// Delta gets a near-pointed upper tip. Every other shape gets at least 0.46, or
        /// the main wing's ratio if that is larger.
        /// </summary>
        private static float ResolveUpperWingTipChordRatio(GalviVo.Core.Airframes.WingShape wingShape)
        {
            const float UpperWingTipChordRatio = 0.46f;
            const float DeltaUpperWingTipChordRatio = 0.035f;
            return wingShape == GalviVo.Core.Airframes.WingShape.Delta
                ? DeltaUpperWingTipChordRatio
                : UnityEngine.Mathf.Max(UpperWingTipChordRatio, AircraftPreviewLayout.ResolveTipChordRatio(wingShape));
        }

        /// <summary>
        /// A 0.3 chord gives 0.033, raised to the 0.045 floor; a 3.0 chord gives 0.33, capped at
        /// 0.22.
        /// </summary>
        private static float ResolveWingThickness(float rootChord)
        {
            return UnityEngine.Mathf.Clamp(rootChord * 0.11f, 0.045f, 0.22f);
        }

        /// <summary>
        /// Each wing half starts this far from the centreline; at 0.68 R it lies inside the
        /// fuselage's lateral radius. Radius 0.6 and span 10 give min(0.408, 2.1) = 0.408, while a
        /// span of 1.5 makes the span term 0.315 the smaller one.
        /// </summary>
        private static float ResolveWingRootOffset(AircraftPreviewLayout layout)
        {
            return UnityEngine.Mathf.Min(layout.FuselageRadius * 0.68f, layout.Span * 0.21f);
        }

        /// <summary>
        /// The same rule for the upper biplane wing with smaller factors: 0.58 R or 19% of span,
        /// whichever is smaller.
        /// </summary>
        private static float ResolveUpperWingRootOffset(AircraftPreviewLayout layout)
        {
            return UnityEngine.Mathf.Min(layout.FuselageRadius * 0.58f, layout.Span * 0.19f);
        }

        /// <summary>
        /// Lofts a blister along the chord at the wing root, 0.92 × thickness tall and 1.1 ×
        /// fuselage radius wide, so one part covers the wing–fuselage joint on both sides. Stations
        /// run from 46% of chord aft of rootX to 48% ahead and pinch to 5% at each end.
        /// </summary>
        private void BuildWingRootFairing(
            string name,
            float rootX,
            float rootY,
            float chord,
            float thickness,
            float fuselageRadius)
        {
            CreateLoftPart(
                name,
                new[] { -chord * 0.46f, -chord * 0.31f, chord * 0.28f, chord * 0.48f },
                new[] { 0.05f, 0.82f, 1f, 0.05f },
                new[] { 0.05f, 1f, 0.9f, 0.05f },
                new UnityEngine.Vector3(rootX, rootY, 0f),
                _fuselageMaterial,
                thickness * 0.92f,
                fuselageRadius * 1.10f,
                16);
        }

        /// <summary>
        /// One strut per side at 27% of the full span from the centreline, or 54% of the half-span.
        /// Each rises 1.5 R from the lower wing root height and leans 0.08 toward −X at the top.
        /// </summary>
        private void BuildBiplaneStruts(AircraftPreviewLayout layout, float lowerWingY)
        {
            var height = layout.FuselageRadius * 1.5f;
            var strutZ = layout.Span * 0.27f;
            CreateCylinderBetween(
                "BiplaneStrutLeft",
                new UnityEngine.Vector3(0f, lowerWingY, -strutZ),
                new UnityEngine.Vector3(-0.08f, lowerWingY + height, -strutZ),
                0.022f,
                _darkMaterial);
            CreateCylinderBetween(
                "BiplaneStrutRight",
                new UnityEngine.Vector3(0f, lowerWingY, strutZ),
                new UnityEngine.Vector3(-0.08f, lowerWingY + height, strutZ),
                0.022f,
                _darkMaterial);
        }

        /// <summary>
        /// Calls BuildWingHalf with side −1 for Left (negative Z) and +1 for Right, so the pair is
        /// mirrored across the X–Y plane and the parts are named with those suffixes.
        /// </summary>
        private void BuildWingPair(
            string name,
            float chordCenterX,
            float rootY,
            float rootOffset,
            float halfSpan,
            float rootChord,
            float tipChordRatio,
            float sweepRatio,
            float thickness,
            float dihedralRatio,
            UnityEngine.Material material)
        {
            BuildWingHalf(
                name + "Left",
                -1f,
                chordCenterX,
                rootY,
                rootOffset,
                halfSpan,
                rootChord,
                tipChordRatio,
                sweepRatio,
                thickness,
                dihedralRatio,
                material);
            BuildWingHalf(
                name + "Right",
                1f,
                chordCenterX,
                rootY,
                rootOffset,
                halfSpan,
                rootChord,
                tipChordRatio,
                sweepRatio,
                thickness,
                dihedralRatio,
                material);
        }

        private void BuildWingHalf(
            string name,
            float side,
            float chordCenterX,
            float rootY,
            float rootOffset,
            float halfSpan,
            float rootChord,
            float tipChordRatio,
            float sweepRatio,
            float thickness,
            float dihedralRatio,
            UnityEngine.Material material)
        {
            // Four spanwise sections sit at 0, 34%, 72% and 100% of the way from rootOffset to
            // halfSpan. Each is a ring of WingAirfoilSegments vertices, giving 48 vertices per
            // half.
            const int sections = 4;
            var stations = new[] { 0f, 0.34f, 0.72f, 1f };
            var vertices = new UnityEngine.Vector3[sections * WingAirfoilSegments];
            for (var section = 0; section < sections; section++)
            {
                var t = stations[section];
                // Chord tapers with a smoothstep over the span; for example, at t = 0.34 smoothT ≈
                // 0.27. Sweep, dihedral and position along the span stay linear in t.
                var smoothT = t * t * (3f - 2f * t);
                // With tip ratio 0.5 at t = 0.34, chord = rootChord × (1 − 0.5 × 0.27) ≈ 0.87 ×
                // rootChord.
                var chord = rootChord * UnityEngine.Mathf.Lerp(1f, tipChordRatio, smoothT);
                var chordX = chordCenterX - (halfSpan * sweepRatio * t);
                // Dihedral raises the chord centre by halfSpan × ratio × 0.12 at the tip:
                // half-span 5 with 0.095 lifts it 0.057, and the high-wing −0.045 lowers it 0.027.
                var chordY = rootY + (halfSpan * dihedralRatio * 0.12f * t);
                var station = side * UnityEngine.Mathf.Lerp(rootOffset, halfSpan, t);
                // Thickness shrinks linearly to 38% at the tip, independent of the chord taper.
                var sectionThickness = thickness * UnityEngine.Mathf.Lerp(1f, 0.38f, t);
                for (var segment = 0; segment < WingAirfoilSegments; segment++)
                {
                    // Each ring is an ellipse, with cosine along the chord on X and sine across
                    // the thickness on Y, so the section is symmetric with no camber. Segment 0 is
                    // at the +X end and segment 6 at the −X end.
                    var angle = 2f * UnityEngine.Mathf.PI * segment / WingAirfoilSegments;
                    var chordOffset = UnityEngine.Mathf.Cos(angle) * chord * 0.5f;
                    var thicknessOffset = UnityEngine.Mathf.Sin(angle) * sectionThickness * 0.5f;
                    vertices[(section * WingAirfoilSegments) + segment] = new UnityEngine.Vector3(
                        chordX + chordOffset,
                        chordY + thicknessOffset,
                        station);
                }
            }

            var triangles = new System.Collections.Generic.List<int>();
            // Three bands of 12 quads, two triangles each, give 72 side triangles per half.
            for (var section = 0; section < sections - 1; section++)
            {
                for (var segment = 0; segment < WingAirfoilSegments; segment++)
                {
                    // The modulo wraps the last segment back to segment 0, closing each ring.
                    var next = (segment + 1) % WingAirfoilSegments;
                    var a = section * WingAirfoilSegments + segment;
                    var b = section * WingAirfoilSegments + next;
                    var c = ((section + 1) * WingAirfoilSegments) + segment;
                    var d = ((section + 1) * WingAirfoilSegments) + next;
                    triangles.Add(a);
                    triangles.Add(b);
                    triangles.Add(c);
                    triangles.Add(b);
                    triangles.Add(d);
                    triangles.Add(c);
                }
            }

            // The root cap and tip cap are wound in opposite directions, and both flip with the
            // side sign, so each end faces outward on mirrored halves.
            CapRing(triangles, 0, WingAirfoilSegments, side < 0f);
            CapRing(
                triangles,
                (sections - 1) * WingAirfoilSegments,
                WingAirfoilSegments,
                side > 0f);
            CreateMeshPart(name, vertices, triangles.ToArray(), material);
        }

        /// <summary>
        /// Fan-triangulates a closed ring from its first vertex. This needs at least 3 vertices and
        /// is only correct for convex rings such as the elliptical airfoil sections used here.
        /// </summary>
        private static void CapRing(
            System.Collections.Generic.List<int> triangles,
            int start,
            int count,
            bool reverse)
        {
            // A ring of count vertices yields count − 2 triangles, so each 12-vertex wing cap gets
            // 10.
            for (var segment = 1; segment < count - 1; segment++)
            {
                if (reverse)
                {
                    triangles.Add(start);
                    triangles.Add(start + segment + 1);
                    triangles.Add(start + segment);
                }
                else
                {
                    triangles.Add(start);
                    triangles.Add(start + segment);
                    triangles.Add(start + segment + 1);
                }
            }
        }

        private void BuildTail(
            GalviVo.Core.Airframes.TailType tailType,
            AircraftPreviewLayout layout,
            AircraftPreviewArchetype archetype)
        {
            // Every tail surface and the root fairing share this X, 39% of length on the −X side.
            var tailX = -layout.FuselageLength * 0.39f;
            // Tail proportions are clamped so tiny or huge wings still give a readable empennage.
            // For example, span 20 gives a half-span of 5.6, which clamps to 3.0.
            var halfSpan = UnityEngine.Mathf.Clamp(layout.Span * 0.28f, 1.35f, 3.0f);
            // Tail chord is 58% of wing chord clamped to 0.5–1.25, so a 1.5 wing chord gives 0.87.
            var chord = UnityEngine.Mathf.Clamp(layout.WingChord * 0.58f, 0.5f, 1.25f);
            // Fin height is 2.25 R (2.5 R for SingleSeat) clamped to 0.9–1.85, so radius 0.6 gives
            // 1.35.
            var fin = UnityEngine.Mathf.Clamp(layout.FuselageRadius * (archetype == AircraftPreviewArchetype.SingleSeat ? 2.5f : 2.25f), 0.9f, 1.85f);
            // The root fairing is built before the tail-type switch, so every tail type, including
            // unlisted values that add no surfaces, gets a fairing.
            BuildTailRootFairing(tailX, layout.FuselageRadius, chord);
            switch (tailType)
            {
                case GalviVo.Core.Airframes.TailType.Classic:
                    // The halfSpan value is passed as the span argument, which BuildHorizontalTail
                    // halves again, so each stabiliser half reaches halfSpan / 2 from the
                    // centreline.
                    BuildHorizontalTail(tailX, layout.FuselageRadius * 0.16f, halfSpan, chord);
                    BuildVerticalFin("ClassicFin", tailX, layout.FuselageRadius * 0.06f, 0f, fin, chord * 0.95f);
                    break;

                case GalviVo.Core.Airframes.TailType.TTail:
                    // On a T-tail the stabiliser sits at 1.08 of the fin height, just under the
                    // 1.18 fin top, so the fin tip shows above it.
                    BuildVerticalFin("TFin", tailX, layout.FuselageRadius * 0.02f, 0f, fin * 1.18f, chord);
                    BuildHorizontalTail(
                        tailX - (chord * 0.08f),
                        layout.FuselageRadius * 0.02f + (fin * 1.08f),
                        halfSpan,
                        chord);
                    break;

                case GalviVo.Core.Airframes.TailType.VTail:
                    // The V-tail surfaces reach 62% of halfSpan out and rise from 0.12 R above the
                    // axis.
                    BuildVTail(tailX, layout.FuselageRadius * 0.12f, halfSpan * 0.62f, chord);
                    break;

                case GalviVo.Core.Airframes.TailType.Twin:
                    BuildHorizontalTail(tailX, layout.FuselageRadius * 0.14f, halfSpan, chord);
                    // The twin fins stand at ±0.38 × halfSpan, 76% of the way along each
                    // stabiliser half, so halfSpan 3 puts them at ±1.14. They are 82% of the fin
                    // height tall, with 75% of the tail chord.
                    BuildVerticalFin("TwinFinLeft", tailX, layout.FuselageRadius * 0.14f, -halfSpan * 0.38f, fin * 0.82f, chord * 0.75f);
                    BuildVerticalFin("TwinFinRight", tailX, layout.FuselageRadius * 0.14f, halfSpan * 0.38f, fin * 0.82f, chord * 0.75f);
                    break;
            }
        }

        /// <summary>
        /// A blister at the tail root, 0.32 R tall and 0.55 R wide, centred 0.10 R above the axis
        /// and reaching 55% of the tail chord either side of tailX.
        /// </summary>
        private void BuildTailRootFairing(float tailX, float radius, float chord)
        {
            CreateLoftPart(
                "TailRootFairing",
                new[] { -chord * 0.55f, -chord * 0.25f, chord * 0.35f, chord * 0.55f },
                new[] { 0.04f, 0.62f, 0.82f, 0.04f },
                new[] { 0.04f, 0.72f, 0.82f, 0.04f },
                new UnityEngine.Vector3(tailX, radius * 0.10f, 0f),
                _fuselageMaterial,
                radius * 0.32f,
                radius * 0.55f,
                14);
        }

        /// <summary>
        /// Reuses the wing builder with fixed proportions whatever the wing shape: 0.045 root
        /// offset, 0.42 tip ratio, 0.20 sweep, 0.04 dihedral, and a thickness of 7.5% of chord with
        /// a 0.045 floor. Its parts are named HorizontalTailLeft and HorizontalTailRight.
        /// </summary>
        private void BuildHorizontalTail(float rootX, float y, float span, float chord)
        {
            BuildWingPair(
                "HorizontalTail",
                rootX,
                y,
                0.045f,
                span * 0.5f,
                chord,
                0.42f,
                0.20f,
                UnityEngine.Mathf.Max(0.045f, chord * 0.075f),
                0.04f,
                _wingMaterial);
        }

        /// <summary>
        /// A four-point outline in the X–Y plane at the given Z. The root runs from 0.48 of chord
        /// forward to 0.48 aft, and the outline narrows to a top point 0.16 of chord aft at full
        /// height. It is extruded across Z by 8% of chord clamped to 0.055–0.11, centred on z.
        /// </summary>
        private void BuildVerticalFin(string name, float rootX, float rootY, float z, float height, float chord)
        {
            var vertices = new[]
            {
                new UnityEngine.Vector3(rootX + chord * 0.48f, rootY, z),
                new UnityEngine.Vector3(rootX + chord * 0.12f, rootY + height * 0.82f, z),
                new UnityEngine.Vector3(rootX - chord * 0.16f, rootY + height, z),
                new UnityEngine.Vector3(rootX - chord * 0.48f, rootY + height * 0.08f, z)
            };
            CreateExtrudedPolygonPart(
                name,
                vertices,
                UnityEngine.Vector3.forward * UnityEngine.Mathf.Clamp(chord * 0.08f, 0.055f, 0.11f),
                _wingMaterial);
        }

        /// <summary>
        /// Each surface is a quadrilateral from a root chord at Z ±0.04 to a tip at Z ±halfSpan.
        /// The tip is raised by 0.72 × halfSpan, shifted 0.2 of chord toward −X, and has 40% of the
        /// root chord. The outline lies in a tilted plane, and the 0.065 extrusion along Y gives it
        /// thickness.
        /// </summary>
        private void BuildVTail(float rootX, float rootY, float halfSpan, float chord)
        {
            for (var side = 0; side < 2; side++)
            {
                var sideSign = side == 0 ? -1f : 1f;
                var root = new UnityEngine.Vector3(rootX, rootY, sideSign * 0.04f);
                var tip = new UnityEngine.Vector3(rootX - chord * 0.2f, rootY + halfSpan * 0.72f, sideSign * halfSpan);
                var halfChordOffset = UnityEngine.Vector3.right * (chord * 0.5f);
                var polygon = new[]
                {
                    root + halfChordOffset,
                    tip + halfChordOffset * 0.4f,
                    tip - halfChordOffset * 0.4f,
                    root - halfChordOffset
                };
                CreateExtrudedPolygonPart(
                    sideSign < 0f ? "VTailLeft" : "VTailRight",
                    polygon,
                    UnityEngine.Vector3.up * 0.065f,
                    _wingMaterial);
            }
        }

        private void BuildEngines(
            GalviVo.Core.Airframes.AirframeParameters parameters,
            GalviVo.Core.Engines.EngineType engineType,
            double bypassRatio,
            AircraftPreviewLayout layout)
        {
            // Same clamp as CalculateWingEngineStations; the single-engine and centreline tests
            // below use the clamped count.
            var engineCount = UnityEngine.Mathf.Clamp(parameters.EngineCount, 1, 6);
            var moduleName = ResolveEngineModuleName(engineType, bypassRatio);
            // Only Turbojet and Turbofan count as jets; every other type gets propeller hardware.
            var isJetModule = engineType == GalviVo.Core.Engines.EngineType.Turbojet
                || engineType == GalviVo.Core.Engines.EngineType.Turbofan;
            // Single-engine designs skip the wing stations entirely and build an integrated nose
            // or centreline engine.
            if (engineCount == 1)
            {
                if (isJetModule)
                {
                    BuildCenterlineJet(bypassRatio, layout, 0, true);
                }
                else
                {
                    BuildNosePropellerEngine(moduleName, layout, 0, true);
                }

                return;
            }

            // Engines are hung below the wing at each station. Their X moves aft as they go
            // outboard, following the small sweep of the main wing.
            var stations = CalculateWingEngineStations(engineCount);
            var mainChord = ResolveMainWingChord(parameters, layout);
            for (var index = 0; index < stations.Length; index++)
            {
                var station = stations[index];
                var span = station * layout.Span * 0.5f;
                // Example with chord 1.5, station 0.54 and span 10: x = 0.51 − 0.54 × 10 × 0.033 ≈
                // 0.33, ahead of the wing's chord centre at −0.12.
                var x = (mainChord * 0.34f) - (UnityEngine.Mathf.Abs(station) * layout.Span * 0.033f);
                // Wing jets are drawn at 94% of module size and propeller engines at 102%. The
                // same scale is applied to the module geometry in BuildEngineModule.
                var scale = isJetModule ? 0.94f : 1.02f;
                var engineRadius = ResolveEngineRadius(moduleName, bypassRatio) * scale;
                var wingBottomY = CalculateWingBottomY(parameters, layout, station);
                // The nacelle is dropped 0.82 of its radius below the wing underside.
                // BuildEnginePylon uses the same 0.82 to find the top of the nacelle, so the two
                // factors must match.
                var position = new UnityEngine.Vector3(x, wingBottomY - (engineRadius * 0.82f), span);
                BuildEngineModule(moduleName, engineType, bypassRatio, position, scale, index);
                // The pylon is built after the module and reuses its position and radius to bridge
                // the nacelle top and the wing underside.
                BuildEnginePylon(index, position, engineRadius, wingBottomY);
            }

            // The odd engine left out of the wing pairs goes on the centreline. It gets the last
            // index, so its part names never clash with the wing engines.
            if (engineCount % 2 != 0)
            {
                if (isJetModule)
                {
                    // For 3 engines the wing stations take indices 0 and 1 and this engine takes
                    // 2. An odd piston-family engine goes into the nose, and an odd jet becomes a
                    // flow path through the fuselage.
                    BuildCenterlineJet(bypassRatio, layout, engineCount - 1, false);
                }
                else
                {
                    BuildNosePropellerEngine(moduleName, layout, engineCount - 1, false);
                }
            }
        }

        private void BuildNosePropellerEngine(
            string moduleName,
            AircraftPreviewLayout layout,
            int index,
            bool isSingleEngine)
        {
            // The single-engine case hands off to the SingleSeat nose, which is lofted to meet the
            // SingleSeat fuselage stations.
            if (isSingleEngine)
            {
                BuildSingleSeatPistonNose(moduleName, layout, index);
                return;
            }

            var isRadial = moduleName == "Radial";
            // Radial cowlings are shorter and rounder: for radius 0.5 a radial cowling is 1.0 long
            // and an inline one 1.675.
            var cowlingLength = isRadial
                ? UnityEngine.Mathf.Clamp(layout.FuselageRadius * 2.0f, 0.7f, 1.32f)
                : UnityEngine.Mathf.Clamp(layout.FuselageRadius * 3.35f, 1.12f, 2.05f);
            var cowlingRadiusY = layout.FuselageRadius * (isRadial ? 0.86f : 0.67f);
            var cowlingRadiusZ = layout.FuselageRadius * (isRadial ? 0.90f : 0.80f);
            var cowlingCenter = layout.FuselageLength * 0.5f;
            // The cowling centre is pulled back 28% of its length from the fuselage end, so its
            // front station at +0.52 of cowling length lands 0.24 of cowling length past that end.
            var position = new UnityEngine.Vector3(
                cowlingCenter - cowlingLength * 0.28f,
                -layout.FuselageRadius * 0.04f,
                0f);
            CreateLoftPart(
                $"NoseCowling_{index}",
                new[] { -cowlingLength * 0.58f, -cowlingLength * 0.38f, -cowlingLength * 0.06f, cowlingLength * 0.30f, cowlingLength * 0.52f },
                new[] { 0.90f, 1f, 0.96f, 0.82f, 0.58f },
                new[] { 0.94f, 1f, 0.98f, 0.86f, 0.60f },
                position,
                _fuselageMaterial,
                cowlingRadiusY,
                cowlingRadiusZ,
                RadialSegments);

            if (!isRadial)
            {
                // A dark hatch on top of the non-radial cowling, laid flat in the X–Z plane at
                // 0.96 of the cowling's vertical radius.
                CreateRoundedPanel(
                    $"NoseCowlingTop_{index}",
                    new UnityEngine.Vector3(position.x - cowlingLength * 0.05f, position.y + cowlingRadiusY * 0.96f, 0f),
                    cowlingLength * 0.72f,
                    cowlingRadiusZ * 0.74f,
                    0.018f,
                    _darkMaterial,
                    14,
                    panelInHorizontalPlane: true);
                // A short dark ring under the front of the cowling, 0.16 of its vertical radius
                // tall and 0.36 of its lateral radius wide.
                CreateLoftPart(
                    $"NoseCoolingIntake_{index}",
                    new[] { -0.06f, 0.06f },
                    new[] { 0.82f, 1f },
                    new[] { 0.82f, 1f },
                    new UnityEngine.Vector3(position.x + cowlingLength * 0.30f, position.y - cowlingRadiusY * 0.57f, 0f),
                    _darkMaterial,
                    cowlingRadiusY * 0.16f,
                    cowlingRadiusZ * 0.36f,
                    WingAirfoilSegments);
            }

            // The square root of wing area serves as a span proxy for propeller size. The radius
            // is at least 92% of the fuselage radius and at most 1.28. For example, an area of 16
            // gives 0.24 + 0.76 = 1.0.
            var spanProxy = UnityEngine.Mathf.Sqrt(layout.WingArea);
            var propRadius = UnityEngine.Mathf.Clamp(
                0.24f + (spanProxy * 0.19f),
                layout.FuselageRadius * 0.92f,
                1.28f);
            // The propeller sits 0.57 of cowling length ahead of the cowling centre, 0.05 of that
            // length past its front ring. Radial and V engines get three blades and the others
            // two; a two-bladed propeller is always built from generated blades.
            BuildPropeller(
                position.x + (cowlingLength * 0.57f),
                position.y,
                0f,
                propRadius,
                isRadial || moduleName == "V" ? 3 : 2,
                index);
        }

        private void BuildSingleSeatPistonNose(string moduleName, AircraftPreviewLayout layout, int index)
        {
            var isRadial = moduleName == "Radial";
            var fuselageLength = layout.FuselageLength;
            var fuselageRadius = layout.FuselageRadius;
            // The cowling starts at 0.16 of length (0.20 for radial) and runs to the nose tip at
            // 0.5. It overlaps the fuselage loft, which ends at 0.27, so the two surfaces
            // intersect rather than needing matched rings.
            var cowlingStart = fuselageLength * (isRadial ? 0.20f : 0.16f);
            var cowlingEnd = fuselageLength * 0.50f;
            // The cowling's front ring and the propeller both sit at this slight downward offset.
            var centerY = -fuselageRadius * 0.015f;
            CreateProfiledLoftPart(
                $"NoseCowling_{index}",
                new[]
                {
                    cowlingStart,
                    fuselageLength * 0.26f,
                    fuselageLength * 0.37f,
                    fuselageLength * 0.46f,
                    cowlingEnd
                },
                new[]
                {
                    fuselageRadius * 0.01f,
                    fuselageRadius * 0.02f,
                    0f,
                    -fuselageRadius * 0.01f,
                    centerY
                },
                isRadial
                    ? new[]
                    {
                        fuselageRadius * 0.86f,
                        fuselageRadius * 0.92f,
                        fuselageRadius * 0.91f,
                        fuselageRadius * 0.78f,
                        fuselageRadius * 0.62f
                    }
                    : new[]
                    {
                        fuselageRadius * 0.84f,
                        fuselageRadius * 0.86f,
                        fuselageRadius * 0.80f,
                        fuselageRadius * 0.69f,
                        fuselageRadius * 0.56f
                    },
                isRadial
                    ? new[]
                    {
                        fuselageRadius * 0.91f,
                        fuselageRadius * 0.96f,
                        fuselageRadius * 0.95f,
                        fuselageRadius * 0.82f,
                        fuselageRadius * 0.65f
                    }
                    : new[]
                    {
                        fuselageRadius * 0.96f,
                        fuselageRadius * 0.98f,
                        fuselageRadius * 0.90f,
                        fuselageRadius * 0.76f,
                        fuselageRadius * 0.58f
                    },
                0f,
                _fuselageMaterial,
                RadialSegments);

            if (!isRadial)
            {
                // A flat dark panel on top of the nose, 0.31 of length long and 1.22 R across, at
                // 0.80 R up; the trailing true lays it in the X–Z plane.
                CreateRoundedPanel(
                    $"NoseCowlingTop_{index}",
                    new UnityEngine.Vector3(fuselageLength * 0.34f, fuselageRadius * 0.80f, 0f),
                    fuselageLength * 0.31f,
                    fuselageRadius * 1.22f,
                    0.022f,
                    _darkMaterial,
                    14,
                    true);
                // The chin intake is a small three-station loft centred 0.67–0.74 R below the
                // axis, between 0.25 and 0.38 of length.
                CreateProfiledLoftPart(
                    $"SinglePistonChinIntake_{index}",
                    new[] { fuselageLength * 0.25f, fuselageLength * 0.31f, fuselageLength * 0.38f },
                    new[] { -fuselageRadius * 0.67f, -fuselageRadius * 0.74f, -fuselageRadius * 0.69f },
                    new[] { fuselageRadius * 0.06f, fuselageRadius * 0.14f, fuselageRadius * 0.08f },
                    new[] { fuselageRadius * 0.20f, fuselageRadius * 0.31f, fuselageRadius * 0.22f },
                    0f,
                    _darkMaterial,
                    10);
            }

            // Exhaust stacks go on both sides at 0.31 of length, 0.22 R up and 0.88 R out, for
            // every single-engine piston type, radial included.
            for (var exhaustSide = 0; exhaustSide < 2; exhaustSide++)
            {
                var sideSign = exhaustSide == 0 ? -1f : 1f;
                CreateRoundedPanel(
                    sideSign < 0f ? $"PistonExhaustStackLeft_{index}" : $"PistonExhaustStackRight_{index}",
                    new UnityEngine.Vector3(fuselageLength * 0.31f, fuselageRadius * 0.22f, sideSign * fuselageRadius * 0.88f),
                    fuselageLength * 0.15f,
                    fuselageRadius * 0.10f,
                    sideSign * 0.026f,
                    _engineMaterial,
                    10);
            }

            // Same propeller sizing as the multi-engine nose.
            var spanProxy = UnityEngine.Mathf.Sqrt(layout.WingArea);
            var propRadius = UnityEngine.Mathf.Clamp(
                0.24f + (spanProxy * 0.19f),
                fuselageRadius * 0.92f,
                1.28f);
            // The propeller sits 0.035 ahead of the nose tip, at the cowling's front height.
            BuildPropeller(
                cowlingEnd + 0.035f,
                centerY,
                0f,
                propRadius,
                isRadial || moduleName == "V" ? 3 : 2,
                index);
        }

        private void BuildCenterlineJet(
            double bypassRatio,
            AircraftPreviewLayout layout,
            int index,
            bool isSingleEngine)
        {
            // Bypass ratio 0–20 is mapped to 0–1, so values above 20 clamp and intakes stop
            // growing.
            var t = UnityEngine.Mathf.InverseLerp(0f, 20f, (float)bypassRatio);
            // Example: radius 0.5 and bypass 5 give t = 0.25 and a factor of 0.60, so the base
            // radius is 0.30, inside the 0.22–0.54 clamp.
            var baseIntakeRadius = UnityEngine.Mathf.Clamp(layout.FuselageRadius * UnityEngine.Mathf.Lerp(0.58f, 0.66f, t), 0.22f, 0.54f);
            // A single-engine intake is 70% of the base radius.
            var intakeRadius = baseIntakeRadius * (isSingleEngine ? 0.70f : 1f);
            // The exhaust is sized from the base radius, so the single-engine reduction does not
            // shrink it.
            var exhaustRadius = baseIntakeRadius * 0.66f;
            var noseX = layout.FuselageLength * 0.5f;
            var tailX = -layout.FuselageLength * 0.5f;
            if (isSingleEngine)
            {
                BuildSingleSeatJetFlowPath(layout, index, intakeRadius, exhaustRadius, noseX, tailX);
                return;
            }

            // isSingleEngine is always false at this point because the single-engine path returned
            // above, so the 1.40 factor is the one that applies.
            var fairingRadius = UnityEngine.Mathf.Clamp(layout.FuselageRadius * (isSingleEngine ? 1.10f : 1.40f), 0.42f, 0.88f);
            // Unity's cylinder primitive is aligned with Y; rotating 90° about Z lays its axis
            // along X, the fuselage axis.
            var axisRotation = UnityEngine.Quaternion.Euler(0f, 0f, 90f);
            // The fairing flares from the intake radius at its +X end to 1.34 × intake radius at
            // its −X end, blending the fuselage into the intake.
            CreateLoftPart(
                $"CenterJetIntakeFairing_{index}",
                new[] { -fairingRadius * 0.62f, -fairingRadius * 0.24f, fairingRadius * 0.18f, fairingRadius * 0.44f },
                new[] { 1.34f, 1.20f, 1.05f, 1.0f },
                new[] { 1.34f, 1.20f, 1.05f, 1.0f },
                new UnityEngine.Vector3(noseX - (fairingRadius * 0.42f), -layout.FuselageRadius * 0.02f, 0),
                _fuselageMaterial,
                intakeRadius,
                intakeRadius,
                RadialSegments);
            // The lip and intake are two thin discs just past noseX: an engine-coloured lip at
            // full intake radius and a dark face at 80% a little further out.
            CreateCylinderPart(
                $"CenterJetIntakeLip_{index}",
                new UnityEngine.Vector3(noseX + 0.012f, -layout.FuselageRadius * 0.02f, 0f),
                intakeRadius,
                0.05f,
                axisRotation,
                _engineMaterial,
                RadialSegments);
            CreateCylinderPart(
                $"CenterJetIntake_{index}",
                new UnityEngine.Vector3(noseX + 0.04f, -layout.FuselageRadius * 0.02f, 0f),
                intakeRadius * 0.8f,
                0.055f,
                axisRotation,
                _darkMaterial,
                RadialSegments);

            // The exhaust fairing radius is 1.45 R clamped to 0.58–1.12. Its centre is offset so
            // its first station lands exactly on tailX, where it matches the exhaust radius.
            var exhaustFairingRadius = UnityEngine.Mathf.Clamp(layout.FuselageRadius * 1.45f, 0.58f, 1.12f);
            var exhaustFairingCenter = tailX + exhaustFairingRadius * 0.43f;
            CreateLoftPart(
                $"CenterJetExhaustFairing_{index}",
                new[] { -exhaustFairingRadius * 0.43f, -exhaustFairingRadius * 0.12f, exhaustFairingRadius * 0.28f, exhaustFairingRadius * 0.57f },
                new[] { 1.0f, 1.10f, 1.28f, 1.45f },
                new[] { 1.0f, 1.10f, 1.28f, 1.45f },
                new UnityEngine.Vector3(exhaustFairingCenter, 0, 0f),
                _fuselageMaterial,
                exhaustRadius,
                exhaustRadius,
                RadialSegments);
            CreateCylinderPart(
                $"CenterJetExhaustLip_{index}",
                new UnityEngine.Vector3(tailX - 0.008f, 0f, 0f),
                exhaustRadius,
                0.045f,
                axisRotation,
                _engineMaterial,
                RadialSegments);
            CreateCylinderPart(
                $"CenterJetExhaust_{index}",
                new UnityEngine.Vector3(tailX - 0.032f, 0f, 0f),
                exhaustRadius * 0.76f,
                0.05f,
                axisRotation,
                _darkMaterial,
                RadialSegments);
        }

        /// <summary>
        /// Builds the single-engine intake and exhaust as profiled lofts that continue the open end
        /// rings of the SingleSeat jet fuselage, with the same lip and disc parts as the
        /// multi-engine path.
        /// </summary>
        private void BuildSingleSeatJetFlowPath(
            AircraftPreviewLayout layout,
            int index,
            float intakeRadius,
            float exhaustRadius,
            float noseX,
            float tailX)
        {
            var fuselageRadius = layout.FuselageRadius;
            var centerY = -fuselageRadius * 0.02f;
            // The nose fairing is 12% of fuselage length clamped to 0.38–0.62, so length 6 gives
            // 0.72, capped at 0.62. It starts at 0.82 R tall by 0.86 R wide and narrows to 1.04 ×
            // intake radius at noseX, slightly wider than the intake lip.
            var compositeNoseLength = UnityEngine.Mathf.Clamp(layout.FuselageLength * 0.12f, 0.38f, 0.62f);
            CreateProfiledLoftPart(
                $"CenterJetIntakeFairing_{index}",
                new[]
                {
                    noseX - compositeNoseLength,
                    noseX - compositeNoseLength * 0.64f,
                    noseX - compositeNoseLength * 0.26f,
                    noseX
                },
                new[] { -fuselageRadius * 0.01f, -fuselageRadius * 0.015f, centerY, centerY },
                new[]
                {
                    fuselageRadius * 0.82f,
                    fuselageRadius * 0.72f,
                    fuselageRadius * 0.58f,
                    intakeRadius * 1.04f
                },
                new[]
                {
                    fuselageRadius * 0.86f,
                    fuselageRadius * 0.75f,
                    fuselageRadius * 0.60f,
                    intakeRadius * 1.04f
                },
                0f,
                _fuselageMaterial,
                RadialSegments);

            var axisRotation = UnityEngine.Quaternion.Euler(0f, 0f, 90f);
            CreateCylinderPart(
                $"CenterJetIntakeLip_{index}",
                new UnityEngine.Vector3(noseX + 0.012f, centerY, 0f),
                intakeRadius,
                0.05f,
                axisRotation,
                _engineMaterial,
                RadialSegments);
            CreateCylinderPart(
                $"CenterJetIntake_{index}",
                new UnityEngine.Vector3(noseX + 0.038f, centerY, 0f),
                intakeRadius * 0.8f,
                0.055f,
                axisRotation,
                _darkMaterial,
                RadialSegments);

            // The tail fairing is 14% of fuselage length clamped to 0.45–0.72. It grows from the
            // exhaust ring at tailX to 0.68 R tall by 0.66 R wide.
            var compositeTailLength = UnityEngine.Mathf.Clamp(layout.FuselageLength * 0.14f, 0.45f, 0.72f);
            CreateProfiledLoftPart(
                $"CenterJetExhaustFairing_{index}",
                new[]
                {
                    tailX,
                    tailX + compositeTailLength * 0.24f,
                    tailX + compositeTailLength * 0.67f,
                    tailX + compositeTailLength
                },
                new[] { 0f, 0f, -fuselageRadius * 0.01f, -fuselageRadius * 0.02f },
                new[]
                {
                    exhaustRadius,
                    fuselageRadius * 0.44f,
                    fuselageRadius * 0.58f,
                    fuselageRadius * 0.68f
                },
                new[]
                {
                    exhaustRadius,
                    fuselageRadius * 0.43f,
                    fuselageRadius * 0.57f,
                    fuselageRadius * 0.66f
                },
                0f,
                _fuselageMaterial,
                RadialSegments);
            CreateCylinderPart(
                $"CenterJetExhaustLip_{index}",
                new UnityEngine.Vector3(tailX - 0.008f, 0f, 0f),
                exhaustRadius,
                0.045f,
                axisRotation,
                _engineMaterial,
                RadialSegments);
            CreateCylinderPart(
                $"CenterJetExhaust_{index}",
                new UnityEngine.Vector3(tailX - 0.032f, 0f, 0f),
                exhaustRadius * 0.76f,
                0.05f,
                axisRotation,
                _darkMaterial,
                RadialSegments);
        }

        /// <summary>
        /// Used under the wing to drop the nacelle and size the pylon. High-bypass radii run from
        /// 0.30 at ratio 10 to 0.40 at 20: ratio 15 gives 0.35, and anything above 20 stays 0.40.
        /// </summary>
        private static float ResolveEngineRadius(string moduleName, double bypassRatio)
        {
            return moduleName switch
            {
                "Radial" => 0.29f,
                "V" => 0.22f,
                "Turbojet" => 0.19f,
                "HighBypassTurbofan" => UnityEngine.Mathf.Lerp(0.30f, 0.40f, UnityEngine.Mathf.InverseLerp(10f, 20f, (float)bypassRatio)),
                "LowBypassTurbofan" => 0.25f,
                _ => 0.19f
            };
        }

        /// <summary>
        /// Matches BuildWingHalf's root height and dihedral. It interpolates linearly from the root
        /// offset to the tip and subtracts half the wing thickness at the root. It ignores the
        /// thickness taper toward the tip, so outboard engines sit slightly below the true surface.
        /// </summary>
        private static float CalculateWingBottomY(
            GalviVo.Core.Airframes.AirframeParameters parameters,
            AircraftPreviewLayout layout,
            float normalizedStation)
        {
            var rootY = parameters.WingPosition switch
            {
                GalviVo.Core.Airframes.WingPosition.High => layout.FuselageRadius * 0.54f,
                GalviVo.Core.Airframes.WingPosition.Low => -layout.FuselageRadius * 0.50f,
                GalviVo.Core.Airframes.WingPosition.Biplane => -layout.FuselageRadius * 0.16f,
                _ => 0f
            };
            // Converts the normalised station to a distance from the centreline and then into
            // BuildWingHalf's t. Example with station 0.54, span 10 and radius 0.6: the distance
            // is 2.7, and t = (2.7 − 0.408) / (5 − 0.408) ≈ 0.50.
            var span = UnityEngine.Mathf.Abs(normalizedStation) * layout.Span * 0.5f;
            var t = UnityEngine.Mathf.InverseLerp(ResolveWingRootOffset(layout), layout.Span * 0.5f, span);
            var dihedral = parameters.WingPosition == GalviVo.Core.Airframes.WingPosition.High ? -0.045f : 0.095f;
            // For a low wing with radius 0.6, chord 1.5 and t 0.5: −0.30 + 5 × 0.095 × 0.12 × 0.5
            // − 0.0825 ≈ −0.354.
            return rootY
                + (layout.Span * 0.5f * dihedral * 0.12f * t)
                - (ResolveWingThickness(ResolveMainWingChord(parameters, layout)) * 0.5f);
        }

        private void BuildEnginePylon(
            int index,
            UnityEngine.Vector3 enginePosition,
            float engineRadius,
            float wingBottomY)
        {
            // The pylon top rises 0.018 above the computed wing underside so it visibly overlaps
            // the wing instead of leaving a gap.
            var attachY = wingBottomY + 0.018f;
            // BuildEngines lowered the engine by 0.82 radius below wingBottomY, so adding it back
            // makes mountY equal wingBottomY, 0.018 below attachY.
            var mountY = enginePosition.y + (engineRadius * 0.82f);
            // Pylon width is 42% of engine radius clamped to 0.07–0.16, so a 0.235 radius gives
            // about 0.099.
            var pylonWidth = UnityEngine.Mathf.Clamp(engineRadius * 0.42f, 0.07f, 0.16f);
            // The outline runs from 0.75 radius ahead to 0.82 radius behind the engine centre in
            // X. It lies in the X–Y plane at z − width / 2 and is extruded along Z by the pylon
            // width.
            CreateExtrudedPolygonPart(
                $"EnginePylon_{index}",
                new[]
                {
                    new UnityEngine.Vector3(enginePosition.x + engineRadius * 0.75f, mountY, enginePosition.z - pylonWidth * 0.5f),
                    new UnityEngine.Vector3(enginePosition.x + engineRadius * 0.34f, attachY, enginePosition.z - pylonWidth * 0.5f),
                    new UnityEngine.Vector3(enginePosition.x - engineRadius * 0.70f, attachY, enginePosition.z - pylonWidth * 0.5f),
                    new UnityEngine.Vector3(enginePosition.x - engineRadius * 0.82f, mountY, enginePosition.z - pylonWidth * 0.5f)
                },
                UnityEngine.Vector3.forward * pylonWidth,
                _engineMaterial);
            // A flat blister at mountY, 0.20 radius tall and 0.75 of the pylon width across,
            // covers the pylon–nacelle joint.
            CreateLoftPart(
                $"PylonNacelleFairing_{index}",
                new[] { -engineRadius * 0.85f, -engineRadius * 0.42f, engineRadius * 0.48f, engineRadius * 0.82f },
                new[] { 0.05f, 0.85f, 1f, 0.05f },
                new[] { 0.05f, 1f, 0.92f, 0.05f },
                new UnityEngine.Vector3(enginePosition.x, mountY, enginePosition.z),
                _engineMaterial,
                engineRadius * 0.20f,
                pylonWidth * 0.75f,
                WingAirfoilSegments);
        }

        private void BuildEngineModule(
            string moduleName,
            GalviVo.Core.Engines.EngineType engineType,
            double bypassRatio,
            UnityEngine.Vector3 position,
            float scale,
            int index)
        {
            // Dispatches on the name from ResolveEngineModuleName. The V module uses the wide
            // inline builder, and the default covers Inline and any name not listed.
            switch (moduleName)
            {
                case "Radial":
                    BuildRadialEngine(position, scale, index);
                    break;
                case "V":
                    BuildInlineEngine(position, scale, index, true);
                    break;
                case "Turbojet":
                    // These radii repeat ResolveEngineRadius. The pylon sizing uses that method,
                    // so the two tables must stay in step.
                    BuildJetEngine(position, scale, index, 0.19f, 1.02f, false);
                    break;
                case "HighBypassTurbofan":
                    BuildJetEngine(
                        position,
                        scale,
                        index,
                        UnityEngine.Mathf.Lerp(0.30f, 0.40f, UnityEngine.Mathf.InverseLerp(10f, 20f, (float)bypassRatio)),
                        1.08f,
                        true);
                    break;
                case "LowBypassTurbofan":
                    // Low-bypass turbofans show a fan as well; only the turbojet is built without
                    // one.
                    BuildJetEngine(position, scale, index, 0.25f, 1.04f, true);
                    break;
                default:
                    BuildInlineEngine(position, scale, index, engineType == GalviVo.Core.Engines.EngineType.V);
                    break;
            }
        }

        private void BuildInlineEngine(
            UnityEngine.Vector3 position,
            float scale,
            int index,
            bool wide)
        {
            // The wide form used for V engines is longer and fatter: 0.86 long by 0.23 by 0.25
            // against 0.78 by 0.19 by 0.18, all times scale.
            var cowlingLength = (wide ? 0.86f : 0.78f) * scale;
            var cowlingRadiusY = (wide ? 0.23f : 0.19f) * scale;
            var cowlingRadiusZ = (wide ? 0.25f : 0.18f) * scale;
            CreateLoftPart(
                $"InlineCowling_{index}",
                new[] { -cowlingLength * 0.52f, -cowlingLength * 0.38f, -cowlingLength * 0.02f, cowlingLength * 0.34f, cowlingLength * 0.50f },
                new[] { 0.72f, 0.94f, 1f, 0.92f, 0.64f },
                new[] { 0.70f, 0.96f, 1f, 0.94f, 0.66f },
                position,
                _engineMaterial,
                cowlingRadiusY,
                cowlingRadiusZ,
                RadialSegments);
            BuildPistonNacelleTail(
                position,
                cowlingLength,
                cowlingRadiusY,
                cowlingRadiusZ,
                scale,
                index);
            if (wide)
            {
                // Two dark cylinder-bank covers sit 0.66 of the vertical radius up and 0.54 of the
                // lateral radius to each side. They run a fixed 0.24 either side of the cowling
                // centre, not multiplied by scale.
                CreateLoftPart(
                    $"VBankLeft_{index}",
                    new[] { -0.24f, 0.24f },
                    new[] { 0.92f, 0.74f },
                    new[] { 0.92f, 0.74f },
                    position + new UnityEngine.Vector3(0, cowlingRadiusY * 0.66f, -cowlingRadiusZ * 0.54f),
                    _darkMaterial,
                    cowlingRadiusY * 0.4f,
                    cowlingRadiusZ * 0.32f,
                    8);
                CreateLoftPart(
                    $"VBankRight_{index}",
                    new[] { -0.24f, 0.24f },
                    new[] { 0.92f, 0.74f },
                    new[] { 0.92f, 0.74f },
                    position + new UnityEngine.Vector3(0, cowlingRadiusY * 0.66f, cowlingRadiusZ * 0.54f),
                    _darkMaterial,
                    cowlingRadiusY * 0.4f,
                    cowlingRadiusZ * 0.32f,
                    8);
            }

            // The propeller sits 0.54 of cowling length ahead of centre, 0.04 of that length past
            // the front station. Its radius is 0.58 wide or 0.52 narrow, times scale.
            BuildPropeller(position.x + (cowlingLength * 0.54f), position.y, position.z, (wide ? 0.58f : 0.52f) * scale, wide ? 3 : 2, index);
        }

        private void BuildRadialEngine(UnityEngine.Vector3 position, float scale, int index)
        {
            // The radial cowling is 0.58 long with a round 0.30 section before scale.
            var cowlingLength = 0.58f * scale;
            var cowlingRadiusY = 0.30f * scale;
            var cowlingRadiusZ = 0.30f * scale;
            CreateLoftPart(
                $"RadialCowling_{index}",
                new[] { -cowlingLength * 0.50f, -cowlingLength * 0.34f, cowlingLength * 0.26f, cowlingLength * 0.48f },
                new[] { 0.76f, 1f, 1f, 0.8f },
                new[] { 0.76f, 1f, 1f, 0.8f },
                position,
                _engineMaterial,
                cowlingRadiusY,
                cowlingRadiusZ,
                RadialSegments);
            BuildPistonNacelleTail(
                position,
                cowlingLength,
                cowlingRadiusY,
                cowlingRadiusZ,
                scale,
                index);
            var radius = cowlingRadiusY * 0.15f;
            // Seven cylinder heads are spaced 360 / 7 ≈ 51.4° apart on a ring at 58% of the
            // cowling radius, 0.40 of cowling length ahead of its centre. Each is a short dark
            // loft along X, 0.14 × scale long.
            for (var cylinder = 0; cylinder < 7; cylinder++)
            {
                var angle = 2f * UnityEngine.Mathf.PI * cylinder / 7f;
                var localPosition = position + new UnityEngine.Vector3(
                    cowlingLength * 0.40f,
                    UnityEngine.Mathf.Cos(angle) * cowlingRadiusY * 0.58f,
                    UnityEngine.Mathf.Sin(angle) * cowlingRadiusZ * 0.58f);
                CreateLoftPart(
                    $"RadialCylinder_{index}_{cylinder}",
                    new[] { -0.07f * scale, 0.07f * scale },
                    new[] { 0.85f, 0.85f },
                    new[] { 0.85f, 0.85f },
                    localPosition,
                    _darkMaterial,
                    radius,
                    radius,
                    8);
            }

            // Radial propellers are 0.64 × scale in radius with three blades, so the pack
            // propeller is used whenever it loaded.
            BuildPropeller(position.x + (cowlingLength * 0.56f), position.y, position.z, 0.64f * scale, 3, index);
        }

        private void BuildPistonNacelleTail(
            UnityEngine.Vector3 enginePosition,
            float cowlingLength,
            float radiusY,
            float radiusZ,
            float scale,
            int index)
        {
            // The tail loft is 0.82 × scale long. Its front station lands 0.08 of tail length
            // ahead of cowlingRear (−0.42 + 0.50), so it overlaps the cowling, and it tapers to
            // 10% at the back.
            var tailLength = 0.82f * scale;
            // cowlingRear is 0.47 of cowling length behind the engine centre, close to the
            // cowling's aft station.
            var cowlingRear = enginePosition.x - cowlingLength * 0.47f;
            CreateLoftPart(
                $"PistonNacelleTail_{index}",
                new[] { -tailLength * 0.58f, -tailLength * 0.24f, tailLength * 0.18f, tailLength * 0.50f },
                new[] { 0.10f, 0.48f, 0.82f, 1f },
                new[] { 0.10f, 0.48f, 0.84f, 1f },
                new UnityEngine.Vector3(cowlingRear - tailLength * 0.42f, enginePosition.y, enginePosition.z),
                _engineMaterial,
                radiusY,
                radiusZ,
                14);
        }

        private void BuildJetEngine(UnityEngine.Vector3 position, float scale, int index, float radius, float length, bool showFan)
        {
            // Callers pass module sizes; radius and length are multiplied by scale once here.
            radius *= scale;
            length *= scale;
            // Six stations, fullest at 0.18 of length ahead of centre, narrowing to 58% at the
            // rear and 82% at the front.
            CreateLoftPart(
                $"JetNacelle_{index}",
                new[] { -length * 0.55f, -length * 0.43f, -length * 0.16f, length * 0.18f, length * 0.40f, length * 0.52f },
                new[] { 0.58f, 0.74f, 0.9f, 1f, 0.96f, 0.82f },
                new[] { 0.58f, 0.74f, 0.9f, 1f, 0.96f, 0.82f },
                position,
                _engineMaterial,
                radius,
                radius,
                RadialSegments);
            var axisRotation = UnityEngine.Quaternion.Euler(0f, 0f, 90f);
            // The intake lip is a three-station ring bulging to 1.05 × radius at 0.53 of length
            // ahead of centre, just past the nacelle's front station at 0.52.
            CreateLoftPart(
                $"JetIntakeLip_{index}",
                new[] { -0.045f, 0f, 0.045f },
                new[] { 0.93f, 1.05f, 0.96f },
                new[] { 0.93f, 1.05f, 0.96f },
                position + new UnityEngine.Vector3(length * 0.53f, 0f, 0f),
                _engineMaterial,
                radius,
                radius,
                RadialSegments);
            // A dark intake face at 72% radius, 0.56 of length forward; the exhaust disc below
            // sits at 50% radius, 0.57 of length aft.
            CreateCylinderPart(
                $"JetIntake_{index}",
                position + new UnityEngine.Vector3(length * 0.56f, 0f, 0f),
                radius * 0.72f,
                0.035f,
                axisRotation,
                _darkMaterial,
                RadialSegments);
            CreateCylinderPart(
                $"JetExhaust_{index}",
                position - new UnityEngine.Vector3(length * 0.57f, 0f, 0f),
                radius * 0.50f,
                0.035f,
                axisRotation,
                _darkMaterial,
                RadialSegments);
            if (showFan)
            {
                // The fan sits at 0.575 of length, in front of the intake face, with 61% of the
                // nacelle radius.
                BuildFan(position.x + length * 0.575f, position.y, position.z, radius * 0.61f, index);
            }
        }

        private void BuildPropeller(float x, float y, float z, float radius, int bladeCount, int index)
        {
            // The hub is a spinner around x: 0.78 of its radius at 0.11 behind, full at x, and
            // closing to 0.10 at 0.16 ahead. Its radius is 16% of the propeller radius.
            CreateLoftPart(
                $"PropHub_{index}",
                new[] { -0.11f, 0f, 0.16f },
                new[] { 0.78f, 1f, 0.10f },
                new[] { 0.78f, 1f, 0.10f },
                new UnityEngine.Vector3(x, y, z),
                _accentMaterial,
                radius * 0.16f,
                radius * 0.16f,
                10);
            // The pack propeller is only used for three or more blades. Two-bladed props are
            // always built as generated blades.
            if (_packPropeller != null && bladeCount >= 3)
            {
                // The pack mesh is scaled uniformly by radius, so one authored at unit radius
                // comes out at the requested size. It sits 0.01 ahead of the hub centre, like the
                // generated blades.
                CreateSharedMeshPart(
                    $"PackPropeller_{index}",
                    _packPropeller,
                    new UnityEngine.Vector3(x + 0.01f, y, z),
                    UnityEngine.Vector3.one * radius,
                    UnityEngine.Quaternion.identity,
                    _darkMaterial);
                return;
            }

            // Generated propeller blades use a half-width of 0.09.
            BuildRotorBlades($"PropBlade_{index}", x + 0.01f, y, z, radius, bladeCount, 0.09f, _darkMaterial);
        }

        private void BuildFan(float x, float y, float z, float radius, int index)
        {
            if (_packFan != null)
            {
                // Like the pack propeller, the pack fan is scaled uniformly by radius.
                CreateSharedMeshPart(
                    $"PackFan_{index}",
                    _packFan,
                    new UnityEngine.Vector3(x, y, z),
                    UnityEngine.Vector3.one * radius,
                    UnityEngine.Quaternion.identity,
                    _accentMaterial);
            }
            else
            {
                // Without a pack fan, twelve narrow generated blades with half-width 0.025 are
                // built instead.
                BuildRotorBlades(
                    $"FanBlade_{index}",
                    x,
                    y,
                    z,
                    radius,
                    WingAirfoilSegments,
                    0.025f,
                    _accentMaterial);
            }

            // A dark hub cone, 0.19 of the fan radius, sits slightly ahead of the blades.
            CreateLoftPart(
                $"FanHub_{index}",
                new[] { -0.040f, 0.050f },
                new[] { 1.00f, 0.52f },
                new[] { 1.00f, 0.52f },
                new UnityEngine.Vector3(x + 0.025f, y, z),
                _darkMaterial,
                radius * 0.19f,
                radius * 0.19f,
                10);
        }

        /// <summary>
        /// The blades are flat extrusions in the Y–Z disc, evenly spaced around X, each thickened
        /// along X by 0.018.
        /// </summary>
        private void BuildRotorBlades(
            string name,
            float x,
            float y,
            float z,
            float radius,
            int bladeCount,
            float bladeWidth,
            UnityEngine.Material material)
        {
            for (var blade = 0; blade < bladeCount; blade++)
            {
                // For 3 blades the angles are 0°, 120° and 240°. axis points outward along the
                // blade in the Y–Z disc, and secondary lies 90° from it in the same disc.
                var spin = blade * 2f * UnityEngine.Mathf.PI / bladeCount;
                var axis = new UnityEngine.Vector3(
                    0f,
                    UnityEngine.Mathf.Cos(spin),
                    UnityEngine.Mathf.Sin(spin));
                var secondary = new UnityEngine.Vector3(
                    0f,
                    -UnityEngine.Mathf.Sin(spin),
                    UnityEngine.Mathf.Cos(spin));
                var origin = new UnityEngine.Vector3(x, y, z);
                // The outline is full width at the root, between 0.16 and 0.18 of the radius,
                // narrows to 0.42 of the width at 0.93 and ends at the tip offset 0.34 to one
                // side, so the blades are slightly asymmetric.
                var polygon = new[]
                {
                    origin + axis * radius * 0.16f - secondary * bladeWidth,
                    origin + axis * radius * 0.93f - secondary * bladeWidth * 0.42f,
                    origin + axis * radius + secondary * bladeWidth * 0.34f,
                    origin + axis * radius * 0.18f + secondary * bladeWidth
                };
                CreateExtrudedPolygonPart(
                    $"{name}_{blade}",
                    polygon,
                    UnityEngine.Vector3.right * 0.018f,
                    material);
            }
        }

        private void BuildLandingGear(
            GalviVo.Core.Airframes.LandingGearType gearType,
            AircraftPreviewLayout layout,
            AircraftPreviewArchetype archetype)
        {
            // Every gear attaches just below the fuselage centreline. The track is at least 0.58
            // even on very slim fuselages; for example, radius 0.3 gives max(0.435, 0.58) = 0.58.
            var attachY = -layout.FuselageRadius * 0.82f;
            var wheelBaseZ = UnityEngine.Mathf.Max(layout.FuselageRadius * 1.45f, 0.58f);
            // Retractable gear shows only two flat door panels and no legs or wheels, so nothing else is
            // built for this gear type.
            if (gearType == GalviVo.Core.Airframes.LandingGearType.Retractable)
            {
                CreateRoundedPanel(
                    "GearDoorLeft",
                    new UnityEngine.Vector3(-0.04f, attachY, -wheelBaseZ * 0.72f),
                    0.50f,
                    0.17f,
                    0.018f,
                    _darkMaterial,
                    10,
                    true);
                CreateRoundedPanel(
                    "GearDoorRight",
                    new UnityEngine.Vector3(-0.04f, attachY, wheelBaseZ * 0.72f),
                    0.50f,
                    0.17f,
                    0.018f,
                    _darkMaterial,
                    10,
                    true);
                return;
            }

            // Fixed gear uses a larger wheel (0.58) than the other gear types (0.38). The
            // same value is also passed on as the fairing flag below.
            var wheelRadius = gearType == GalviVo.Core.Airframes.LandingGearType.Fixed
                ? 0.58f
                : 0.38f;
            // Wheel width is 0.28 R clamped to 0.13–0.23.
            var wheelWidth = UnityEngine.Mathf.Clamp(layout.FuselageRadius * 0.28f, 0.13f, 0.23f);
            // The wheel centre sits one wheel radius below the attach height.
            var wheelY = attachY - wheelRadius;
            // The main gear sits just off mid-length, 4% of length on the −X side.
            var mainX = -layout.FuselageLength * 0.04f;
            // Main legs splay outward: each top sits at 48% of the track and its wheel at the full
            // track, 0.08 further toward +X.
            BuildGearLeg(
                "MainGearLeft",
                new UnityEngine.Vector3(mainX, attachY, -wheelBaseZ * 0.48f),
                new UnityEngine.Vector3(mainX + 0.08f, wheelY, -wheelBaseZ),
                wheelWidth,
                gearType == GalviVo.Core.Airframes.LandingGearType.Fixed,
                archetype);
            BuildGearLeg(
                "MainGearRight",
                new UnityEngine.Vector3(mainX, attachY, wheelBaseZ * 0.48f),
                new UnityEngine.Vector3(mainX + 0.08f, wheelY, wheelBaseZ),
                wheelWidth,
                gearType == GalviVo.Core.Airframes.LandingGearType.Fixed,
                archetype);
            // The nose gear stands at 0.34 of length on the +X side, on the centreline.
            var noseX = layout.FuselageLength * 0.34f;
            // The nose leg is given 0.72 of the main wheel width as its wheelRadius argument. Its
            // wheel centre is raised by a tenth of the main wheel radius.
            BuildGearLeg(
                "NoseGear",
                new UnityEngine.Vector3(noseX, attachY, 0f),
                new UnityEngine.Vector3(noseX + 0.03f, wheelY + wheelRadius * 0.1f, 0f),
                wheelWidth * 0.72f,
                false,
                archetype);
        }

        /// <summary>
        /// Builds a strut, one wheel (two for Transport main gear) and optionally a fairing; every
        /// size derives from the wheelRadius argument.
        /// </summary>
        private void BuildGearLeg(
            string name,
            UnityEngine.Vector3 top,
            UnityEngine.Vector3 wheelCenter,
            float wheelRadius,
            bool addFairing,
            AircraftPreviewArchetype archetype)
        {
            // The strut stops at about half a wheel radius above the wheel centre instead of
            // reaching the axle, so it does not poke through the tyre.
            CreateCylinderBetween(
                name + "Strut",
                top,
                wheelCenter + UnityEngine.Vector3.up * wheelRadius * 0.52f,
                UnityEngine.Mathf.Max(0.018f, wheelRadius * 0.13f),
                _engineMaterial);
            // Transport and Regional use the large pack wheel; SingleSeat and Commuter use the
            // small one.
            var wheelMesh = archetype == AircraftPreviewArchetype.Transport
                    || archetype == AircraftPreviewArchetype.Regional
                ? _packWheelLarge
                : _packWheelSmall;
            // The pack wheel is scaled uniformly by wheelRadius, like the pack propeller.
            if (wheelMesh != null)
            {
                CreateSharedMeshPart(
                    name + "Wheel",
                    wheelMesh,
                    wheelCenter,
                    UnityEngine.Vector3.one * wheelRadius,
                    UnityEngine.Quaternion.identity,
                    _darkMaterial);
            }
            else
            {
                // The generated wheel is a primitive cylinder turned 90° about X so its axle lies
                // along Z, with a width of 42% of its radius.
                CreateCylinderPart(
                    name + "Wheel",
                    wheelCenter,
                    wheelRadius,
                    wheelRadius * 0.42f,
                    UnityEngine.Quaternion.Euler(90f, 0f, 0f),
                    _darkMaterial,
                    14);
            }

            // Only Transport main gear gets a second, outboard wheel. Sign(z) pushes it away from
            // the centreline on either side. wheelMesh may be null here when no pack wheel is
            // loaded, which leaves the part with an empty MeshFilter.
            if (name.StartsWith("MainGear", System.StringComparison.Ordinal)
                && archetype == AircraftPreviewArchetype.Transport)
            {
                // wheelBaseZ is at least 0.58, so main wheel centres never lie on the centreline
                // and the sign always follows the side.
                var axleOutwardSign = UnityEngine.Mathf.Sign(wheelCenter.z);
                // The outer wheel sits 62% of a wheel radius further from the centreline than the
                // first.
                CreateSharedMeshPart(
                    name + "WheelOuter",
                    wheelMesh,
                    wheelCenter + new UnityEngine.Vector3(0f, 0f, axleOutwardSign * wheelRadius * 0.62f),
                    UnityEngine.Vector3.one * wheelRadius,
                    UnityEngine.Quaternion.identity,
                    _darkMaterial);
            }

            if (addFairing)
            {
                // The fixed-gear spat is a three-station loft raised 0.35 radius above the wheel
                // centre, 0.88 radius tall and 0.48 radius wide, over a fixed 0.44 in X.
                CreateLoftPart(
                    name + "Fairing",
                    new[] { -0.24f, -0.06f, 0.20f },
                    new[] { 0.25f, 1f, 0.55f },
                    new[] { 0.45f, 1f, 0.62f },
                    wheelCenter + new UnityEngine.Vector3(0f, wheelRadius * 0.35f, 0f),
                    _fuselageMaterial,
                    wheelRadius * 0.88f,
                    wheelRadius * 0.48f,
                    10);
            }
        }

        /// <summary>
        /// Used by BuildTransportCockpit for the cockpit glazing of every non-SingleSeat archetype.
        /// </summary>
        private void CreateCanopyPart(string name, float centerX, float baseY, float length, float halfWidth, float height, UnityEngine.Material material)
        {
            // Seven stations of 11 arc vertices cover a half-ellipse from +Z over the top to −Z.
            // The profile follows (1 − u²)^0.62, so both ends pinch to zero. The ends are left
            // open.
            var vertices = new UnityEngine.Vector3[7 * 11];
            for (var station = 0; station < 7; station++)
            {
                var xUnit = station / 6f;
                var u = xUnit * 2f - 1f;
                // Stations 0 to 6 give shape factors 0, 0.69, 0.93, 1, 0.93, 0.69 and 0, so the
                // glazing is fullest in the middle.
                var shape = UnityEngine.Mathf.Pow(UnityEngine.Mathf.Max(0f, 1f - u * u), 0.62f);
                var x = centerX + u * length * 0.5f;
                for (var arc = 0; arc <= 10; arc++)
                {
                    // Arc 0 is at +Z, arc 5 at the top and arc 10 at −Z; the arc does not close
                    // underneath.
                    var angle = UnityEngine.Mathf.PI * arc / 10f;
                    vertices[station * 11 + arc] = new UnityEngine.Vector3(
                        x,
                        baseY + UnityEngine.Mathf.Sin(angle) * height * shape,
                        UnityEngine.Mathf.Cos(angle) * halfWidth * shape);
                }
            }

            var triangles = new System.Collections.Generic.List<int>();
            // Six bands of ten quads give 120 triangles.
            for (var station = 0; station < 6; station++)
            {
                for (var arc = 0; arc < 10; arc++)
                {
                    var a = station * 11 + arc;
                    var b = a + 1;
                    var c = (station + 1) * 11 + arc;
                    var d = c + 1;
                    triangles.Add(a);
                    triangles.Add(b);
                    triangles.Add(c);
                    triangles.Add(b);
                    triangles.Add(d);
                    triangles.Add(c);
                }
            }

            CreateMeshPart(name, vertices, triangles.ToArray(), material);
        }

        private void CreateProfiledCanopyPart(
            string name,
            System.Collections.Generic.IReadOnlyList<float> x,
            System.Collections.Generic.IReadOnlyList<float> halfWidths,
            System.Collections.Generic.IReadOnlyList<float> heights,
            float baseY,
            UnityEngine.Material material,
            int arcSegments)
        {
            // All station lists must line up one-to-one. A single station would create no
            // triangles, and an empty list would give a negative array size.
            if (x.Count != halfWidths.Count || x.Count != heights.Count)
            {
                throw new System.ArgumentException(
                    "Canopy profile station arrays must have equal lengths.");
            }

            // Each station has arcSegments + 1 vertices because the half-arc is open and both
            // ends, +Z and −Z, need their own vertex; 6 stations of 10 segments give 66 vertices.
            var vertices = new UnityEngine.Vector3[x.Count * (arcSegments + 1)];
            for (var station = 0; station < x.Count; station++)
            {
                for (var arc = 0; arc <= arcSegments; arc++)
                {
                    var angle = UnityEngine.Mathf.PI * arc / arcSegments;
                    vertices[station * (arcSegments + 1) + arc] = new UnityEngine.Vector3(
                        x[station],
                        baseY + UnityEngine.Mathf.Sin(angle) * heights[station],
                        UnityEngine.Mathf.Cos(angle) * halfWidths[station]);
                }
            }

            // The capacity is exact: (stations − 1) × arcSegments quads, each two triangles of
            // three indices.
            var triangles = new System.Collections.Generic.List<int>((x.Count - 1) * arcSegments * 6);
            for (var station = 0; station < x.Count - 1; station++)
            {
                // There is no modulo wrap here, unlike the closed lofts, because the last arc
                // vertex is the −Z end.
                for (var arc = 0; arc < arcSegments; arc++)
                {
                    var a = station * (arcSegments + 1) + arc;
                    var b = a + 1;
                    var c = (station + 1) * (arcSegments + 1) + arc;
                    var d = c + 1;
                    triangles.Add(a);
                    triangles.Add(b);
                    triangles.Add(c);
                    triangles.Add(b);
                    triangles.Add(d);
                    triangles.Add(c);
                }
            }

            CreateMeshPart(name, vertices, triangles.ToArray(), material);
        }

        private void CreateRoundedPanel(
            string name,
            UnityEngine.Vector3 center,
            float width,
            float height,
            float extrusion,
            UnityEngine.Material material,
            int segments,
            bool panelInHorizontalPlane = false)
        {
            // The outline is an ellipse of segments points, width along X and height along Y, or
            // along Z when panelInHorizontalPlane is set. With fewer than 3 segments
            // CreateExtrudedPolygonPart returns without creating anything.
            var polygon = new UnityEngine.Vector3[segments];
            for (var segment = 0; segment < segments; segment++)
            {
                var angle = 2f * UnityEngine.Mathf.PI * segment / segments;
                var alongWidth = UnityEngine.Mathf.Cos(angle) * width * 0.5f;
                var alongHeight = UnityEngine.Mathf.Sin(angle) * height * 0.5f;
                polygon[segment] = panelInHorizontalPlane
                    ? center + new UnityEngine.Vector3(alongWidth, 0f, alongHeight)
                    : center + new UnityEngine.Vector3(alongWidth, alongHeight, 0f);
            }

            // Upright panels extrude along Z and flat ones along Y. Because the extrusion is
            // centred, a negative value flips the outline's winding but not the panel's position.
            CreateExtrudedPolygonPart(
                name,
                polygon,
                panelInHorizontalPlane ? UnityEngine.Vector3.up * extrusion : UnityEngine.Vector3.forward * extrusion,
                material);
        }

        private void CreateLoftPart(
            string name,
            System.Collections.Generic.IReadOnlyList<float> x,
            System.Collections.Generic.IReadOnlyList<float> radiusYScale,
            System.Collections.Generic.IReadOnlyList<float> radiusZScale,
            UnityEngine.Vector3 center,
            UnityEngine.Material material,
            float radius = 1f,
            System.Nullable<float> radiusZOverride = null,
            int segments = RadialSegments)
        {
            // If no Z radius is given, the loft has a circular cross-section. The scale lists
            // multiply radius and radiusZ per station, and the ends are left uncapped.
            var radiusZ = radiusZOverride ?? radius;
            // Each station gets one ring of segments vertices with no duplicated seam vertex.
            // Stations and scale lists are indexed together, so each scale list needs at least as
            // many entries as x.
            var vertices = new UnityEngine.Vector3[x.Count * segments];
            // Six indices per quad. A single station gives an empty array, and an empty x list
            // throws here because the array size is negative.
            var triangles = new int[(x.Count - 1) * segments * 6];
            for (var station = 0; station < x.Count; station++)
            {
                for (var segment = 0; segment < segments; segment++)
                {
                    var angle = 2f * UnityEngine.Mathf.PI * segment / segments;
                    // Cosine drives Y and sine drives Z, so segment 0 is at the top. With radius
                    // 0.3, radiusZ 0.4 and Z scale 0.5, the segment at 90° lies 0.2 from the
                    // centre along Z.
                    vertices[station * segments + segment] = center + new UnityEngine.Vector3(
                        x[station],
                        UnityEngine.Mathf.Cos(angle) * radius * radiusYScale[station],
                        UnityEngine.Mathf.Sin(angle) * radiusZ * radiusZScale[station]);
                }
            }

            var triangleIndex = 0;
            for (var station = 0; station < x.Count - 1; station++)
            {
                for (var segment = 0; segment < segments; segment++)
                {
                    // The modulo closes each ring by joining the last segment to segment 0.
                    var nextSegment = (segment + 1) % segments;
                    var a = station * segments + segment;
                    var b = station * segments + nextSegment;
                    var c = (station + 1) * segments + segment;
                    var d = (station + 1) * segments + nextSegment;
                    triangles[triangleIndex++] = a;
                    triangles[triangleIndex++] = b;
                    triangles[triangleIndex++] = c;
                    triangles[triangleIndex++] = b;
                    triangles[triangleIndex++] = d;
                    triangles[triangleIndex++] = c;
                }
            }

            CreateMeshPart(name, vertices, triangles, material);
        }

        private void CreateProfiledLoftPart(
            string name,
            System.Collections.Generic.IReadOnlyList<float> x,
            System.Collections.Generic.IReadOnlyList<float> centerY,
            System.Collections.Generic.IReadOnlyList<float> radiusY,
            System.Collections.Generic.IReadOnlyList<float> radiusZ,
            float centerZ,
            UnityEngine.Material material,
            int segments)
        {
            // The four station lists must have equal length. Fewer than two stations leaves the
            // mesh with no triangles.
            if (x.Count != centerY.Count || x.Count != radiusY.Count || x.Count != radiusZ.Count)
            {
                throw new System.ArgumentException(
                    "Loft profile station arrays must have equal lengths.");
            }

            // Same ring layout as CreateLoftPart, but each station carries its own absolute centre
            // height and radii instead of scale factors around a shared centre; centerZ is the
            // same for every station.
            var vertices = new UnityEngine.Vector3[x.Count * segments];
            var triangles = new int[(x.Count - 1) * segments * 6];
            for (var station = 0; station < x.Count; station++)
            {
                for (var segment = 0; segment < segments; segment++)
                {
                    var angle = 2f * UnityEngine.Mathf.PI * segment / segments;
                    // Example: centerY −0.01, radiusY 0.4 and radiusZ 0.45 put the 90° vertex at
                    // (x, −0.01, centerZ + 0.45).
                    vertices[station * segments + segment] = new UnityEngine.Vector3(
                        x[station],
                        centerY[station] + (UnityEngine.Mathf.Cos(angle) * radiusY[station]),
                        centerZ + (UnityEngine.Mathf.Sin(angle) * radiusZ[station]));
                }
            }

            var triangleIndex = 0;
            for (var station = 0; station < x.Count - 1; station++)
            {
                for (var segment = 0; segment < segments; segment++)
                {
                    var nextSegment = (segment + 1) % segments;
                    var a = station * segments + segment;
                    var b = station * segments + nextSegment;
                    var c = (station + 1) * segments + segment;
                    var d = (station + 1) * segments + nextSegment;
                    triangles[triangleIndex++] = a;
                    triangles[triangleIndex++] = b;
                    triangles[triangleIndex++] = c;
                    triangles[triangleIndex++] = b;
                    triangles[triangleIndex++] = d;
                    triangles[triangleIndex++] = c;
                }
            }

            CreateMeshPart(name, vertices, triangles, material);
        }

        private void CreateExtrudedPolygonPart(
            string name,
            System.Collections.Generic.IReadOnlyList<UnityEngine.Vector3> sourcePolygon,
            UnityEngine.Vector3 extrusion,
            UnityEngine.Material material)
        {
            // The copy keeps the caller's array untouched when the ring is reversed below.
            var polygon = new System.Collections.Generic.List<UnityEngine.Vector3>(sourcePolygon);
            // Fewer than three points cannot form a face, so the call quietly creates nothing
            // rather than throwing.
            if (polygon.Count < 3)
            {
                return;
            }

            // Keep the side-wall winding consistent for every authored profile.
            var normal = UnityEngine.Vector3.Cross(
                polygon[1] - polygon[0],
                polygon[2] - polygon[0]);
            // Reverses the ring when its face normal, taken from the first three vertices, points
            // against the extrusion, so the cap and side-wall index patterns below always face
            // outward. This assumes the polygon is planar and its first three points are not
            // collinear; with collinear points the normal is zero, the dot product is zero and
            // nothing is reversed.
            if (UnityEngine.Vector3.Dot(normal, extrusion) < 0f)
            {
                polygon.Reverse();
            }

            var count = polygon.Count;
            var vertices = new UnityEngine.Vector3[count * 2];
            // The extrusion is centred on the polygon plane: half goes behind it and half in
            // front, so panels straddle the surface they sit on.
            var half = extrusion * 0.5f;
            for (var index = 0; index < count; index++)
            {
                // Vertex i and vertex count + i are the same outline point on the back and front
                // rings.
                vertices[index] = polygon[index] - half;
                vertices[count + index] = polygon[index] + half;
            }

            // Capacity: count − 2 triangles per cap, two caps, three indices each, plus two
            // triangles per side quad.
            var triangles = new System.Collections.Generic.List<int>((count - 2) * 6 + count * 6);
            // Fan-triangulates both caps from vertex 0, which is only correct for convex outlines.
            // The back cap (first ring) uses reversed order so it faces away from the front cap
            // (second ring).
            for (var index = 1; index < count - 1; index++)
            {
                triangles.Add(0);
                triangles.Add(index + 1);
                triangles.Add(index);
                triangles.Add(count);
                triangles.Add(count + index);
                triangles.Add(count + index + 1);
            }

            // One quad per outline edge; next wraps to 0 to close the wall.
            for (var index = 0; index < count; index++)
            {
                var next = (index + 1) % count;
                triangles.Add(index);
                triangles.Add(next);
                triangles.Add(count + index);
                triangles.Add(next);
                triangles.Add(count + next);
                triangles.Add(count + index);
            }

            // Caps and side walls share vertices, so the recalculated normals are averaged across
            // each rim and panels shade as rounded rather than sharp-edged.
            CreateMeshPart(name, vertices, triangles.ToArray(), material);
        }

        private void CreateCylinderBetween(
            string name,
            UnityEngine.Vector3 start,
            UnityEngine.Vector3 end,
            float radius,
            UnityEngine.Material material)
        {
            // Example: from (0, 0, 0) to (0, 2, 0) the length is 2, the centre (0, 1, 0) and the Y
            // scale 1, so the 2-unit primitive spans exactly those points.
            var delta = end - start;
            var part = CreatePrimitivePart(
                UnityEngine.PrimitiveType.Cylinder,
                name,
                (start + end) * 0.5f,
                new UnityEngine.Vector3(radius * 2f, delta.magnitude * 0.5f, radius * 2f),
                UnityEngine.Quaternion.FromToRotation(UnityEngine.Vector3.up, delta.normalized),
                material);
            // Sets the same rotation already passed to CreatePrimitivePart. Unity's cylinder
            // primitive is 2 units tall along Y, so a Y scale of half the length spans from start
            // to end once aligned with delta.
            part.transform.localRotation = UnityEngine.Quaternion.FromToRotation(UnityEngine.Vector3.up, delta.normalized);
        }

        private void CreateBoxPart(
            string name,
            UnityEngine.Vector3 position,
            UnityEngine.Vector3 scale,
            UnityEngine.Quaternion rotation,
            UnityEngine.Material material)
        {
            // Unity's cube primitive is one unit on each side, so scale is the full box size; the
            // leading-edge accent comes out 0.055 by 0.025 by 64% of span.
            CreatePrimitivePart(UnityEngine.PrimitiveType.Cube, name, position, scale, rotation, material);
        }

        private void CreateCylinderPart(
            string name,
            UnityEngine.Vector3 position,
            float radius,
            float length,
            UnityEngine.Quaternion rotation,
            UnityEngine.Material material,
            int ignoredSegments)
        {
            // Unity's cylinder is 2 units tall and 1 unit across, so the scale is diameter by
            // half-length. The segment count is not used because the primitive's own tessellation
            // is kept.
            CreatePrimitivePart(
                UnityEngine.PrimitiveType.Cylinder,
                name,
                position,
                new UnityEngine.Vector3(radius * 2f, length * 0.5f, radius * 2f),
                rotation,
                material);
        }

        private UnityEngine.GameObject CreatePrimitivePart(
            UnityEngine.PrimitiveType primitiveType,
            string name,
            UnityEngine.Vector3 position,
            UnityEngine.Vector3 scale,
            UnityEngine.Quaternion rotation,
            UnityEngine.Material material)
        {
            // CreatePrimitive builds a mesh filter, renderer and collider at the scene root; the
            // part is parented and placed below.
            var part = UnityEngine.GameObject.CreatePrimitive(primitiveType);
            part.name = name;
            // HideAndDontSave keeps these runtime objects out of the hierarchy and out of saved
            // scenes, so they must be destroyed explicitly; Clear does that through _parts.
            part.hideFlags = UnityEngine.HideFlags.HideAndDontSave;
            part.layer = _layer;
            // With worldPositionStays false, the local values set next are relative to the root.
            part.transform.SetParent(_root, worldPositionStays: false);
            part.transform.localPosition = position;
            part.transform.localRotation = rotation;
            part.transform.localScale = scale;
            // The collider from CreatePrimitive is removed straight away, so preview parts never
            // take part in physics or raycasts.
            var collider = part.GetComponent<UnityEngine.Collider>();
            if (collider != null)
            {
                UnityEngine.Object.DestroyImmediate(collider);
            }

            // sharedMaterial assigns the material without a per-renderer copy, so nothing here
            // creates a material to destroy.
            part.GetComponent<UnityEngine.Renderer>().sharedMaterial = material;
            _parts.Add(part);
            return part;
        }

        /// <summary>
        /// Every generated mesh is recorded in _meshes and its GameObject in _parts, so Clear can
        /// destroy both. Normals are recomputed from shared vertices, which gives smooth shading
        /// across seams that share vertices.
        /// </summary>
        private void CreateMeshPart(
            string name,
            UnityEngine.Vector3[] vertices,
            int[] triangles,
            UnityEngine.Material material)
        {
            var mesh = new UnityEngine.Mesh
            {
                name = name + "Mesh",
                hideFlags = UnityEngine.HideFlags.HideAndDontSave
            };
            // Vertices are assigned before triangles because Unity checks triangle indices against
            // the current vertex count. These meshes stay in the default 16-bit index range; the
            // largest, a nine-station loft of 18 segments, has 162 vertices.
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            _meshes.Add(mesh);

            // The part keeps the root's origin, rotation and unit scale because the vertices were
            // already placed in root-local coordinates.
            var part = new UnityEngine.GameObject(name)
            {
                hideFlags = UnityEngine.HideFlags.HideAndDontSave,
                layer = _layer
            };
            part.transform.SetParent(_root, worldPositionStays: false);
            // sharedMesh references the generated mesh directly, so the one registered in _meshes
            // is the one drawn.
            part.AddComponent<UnityEngine.MeshFilter>().sharedMesh = mesh;
            part.AddComponent<UnityEngine.MeshRenderer>().sharedMaterial = material;
            _parts.Add(part);
        }

        /// <summary>
        /// The mesh is assigned but not added to _meshes, so Clear never destroys it. That keeps
        /// Resources-loaded pack meshes alive across rebuilds. Meshes produced by
        /// CreateStationDeformedFuselage are registered separately when they are created.
        /// </summary>
        private void CreateSharedMeshPart(
            string name,
            UnityEngine.Mesh mesh,
            UnityEngine.Vector3 position,
            UnityEngine.Vector3 scale,
            UnityEngine.Quaternion rotation,
            UnityEngine.Material material)
        {
            var part = new UnityEngine.GameObject(name)
            {
                hideFlags = UnityEngine.HideFlags.HideAndDontSave,
                layer = _layer
            };
            part.transform.SetParent(_root, worldPositionStays: false);
            // Unlike CreateMeshPart, this path places the part with an explicit transform, so one
            // mesh can be drawn at several positions and sizes, as with wheels and propellers.
            part.transform.localPosition = position;
            part.transform.localScale = scale;
            part.transform.localRotation = rotation;
            part.AddComponent<UnityEngine.MeshFilter>().sharedMesh = mesh;
            part.AddComponent<UnityEngine.MeshRenderer>().sharedMaterial = material;
            _parts.Add(part);
        }
    }
}
