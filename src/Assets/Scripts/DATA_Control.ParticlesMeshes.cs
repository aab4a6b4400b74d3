/*
 * Builds the runtime pieces for block models: particle effects chosen by preset name, colliders
 * parsed from a compact text spec, rich-text stat summaries for block ids, and meshes parsed from
 * Wavefront OBJ-style text. The collider parser uses parsevector3, which logs a warning and
 * substitutes zeros instead of throwing, while single-float fields go through float.Parse and can
 * throw. The code reads shared lookup tables held elsewhere in this partial class: materialdata
 * for particle materials, blockiddata for block definitions and defaultappsettings for preset
 * settings. setdefaultsettings pushes one preset through the individual setting methods and then
 * makes the menu's apply button visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class DATA_Control : MonoBehaviour
{
    /// <summary>
    /// Every preset adds a new ParticleSystem to model, fills its modules and returns the
    /// ParticleSystemRenderer that Unity attaches alongside it. All presets share the
    /// "particleboost" material, so that key must exist in materialdata. An unrecognised type adds
    /// nothing and returns null, so callers have to handle a null renderer.
    /// </summary>
    public Renderer addparticletoobj(GameObject model, string type)
    {
        // With the shape module off, particles leave along the emit direction, and the negative
        // start speed sends them the opposite way. At 180 particles/s living 0.4 s, about 72 are
        // alive at once, under the 90 cap.
        if (type == "boost")
        {
            ParticleSystem ps = model.AddComponent<ParticleSystem>();

            ParticleSystem.MainModule mainmod = ps.main;
            mainmod.duration = 4f;
            mainmod.startLifetimeMultiplier = 0.4f;
            // The 4 s duration only sets the loop length, because the system keeps looping.
            mainmod.startSpeedMultiplier = -15f;
            mainmod.maxParticles = 90;
            // Transform mode takes emitter velocity from the transform's movement, so moving the
            // object carries that motion into the particles.
            mainmod.emitterVelocityMode = ParticleSystemEmitterVelocityMode.Transform;
            mainmod.playOnAwake = true;

            ParticleSystem.ShapeModule shape = ps.shape;
            // Disabling the shape module makes every particle spawn at the object's origin rather
            // than across a volume.
            shape.enabled = false;
            ParticleSystem.EmissionModule emission = ps.emission;
            emission.rateOverTimeMultiplier = 180;
            ParticleSystem.ColorOverLifetimeModule colorov = ps.colorOverLifetime;
            colorov.enabled = true;

            Gradient gradient = new Gradient();
            // Alpha falls from 1 at birth to 0 at 60% of lifetime, so each particle is invisible
            // for its last 40%, roughly the final 0.16 s of 0.4 s.
            gradient.alphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 0.6f) };
            // The colour blends from blue to white over the same 0–0.6 span, and the alpha keys
            // above control fading.
            gradient.colorKeys = new GradientColorKey[] { new GradientColorKey(new Color32(0, 122, 255, 255), 0f), new GradientColorKey(new Color32(255, 255, 255, 0), 0.6f) };
            colorov.color = new ParticleSystem.MinMaxGradient(gradient);

            ParticleSystem.SizeOverLifetimeModule sizeov = ps.sizeOverLifetime;
            sizeov.enabled = true;
            // Size starts at 1.7× and shrinks to 0 by 74% of lifetime, then stays at 0 past the
            // last key.
            sizeov.size = new ParticleSystem.MinMaxCurve(1, new AnimationCurve(new Keyframe[] { new Keyframe(0f, 1.7f), new Keyframe(0.74f, 0f) }));

            // GetComponent finds the renderer that AddComponent<ParticleSystem> brought along, so
            // this needs no null check.
            ParticleSystemRenderer psr = model.GetComponent<ParticleSystemRenderer>();
            psr.material = materialdata["particleboost"];

            return psr;
        }
        else if (type == "boostmega")
        {
            ParticleSystem ps = model.AddComponent<ParticleSystem>();

            ParticleSystem.MainModule mainmod = ps.main;
            mainmod.startSize = 2.2f;
            mainmod.duration = 4f;
            mainmod.startLifetimeMultiplier = 0.4f;
            mainmod.startSpeedMultiplier = -30f;
            mainmod.maxParticles = 90;
            mainmod.emitterVelocityMode = ParticleSystemEmitterVelocityMode.Transform;
            mainmod.playOnAwake = true;

            ParticleSystem.ShapeModule shape = ps.shape;
            shape.enabled = false;
            ParticleSystem.EmissionModule emission = ps.emission;
            emission.rateOverTimeMultiplier = 180;
            ParticleSystem.ColorOverLifetimeModule colorov = ps.colorOverLifetime;
            colorov.enabled = true;

            Gradient gradient = new Gradient();
            gradient.alphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 0.6f) };
            gradient.colorKeys = new GradientColorKey[] { new GradientColorKey(new Color32(0, 122, 255, 255), 0f), new GradientColorKey(new Color32(255, 255, 255, 0), 0.6f) };
            colorov.color = new ParticleSystem.MinMaxGradient(gradient);

            ParticleSystem.SizeOverLifetimeModule sizeov = ps.sizeOverLifetime;
            sizeov.enabled = true;
            sizeov.size = new ParticleSystem.MinMaxCurve(1, new AnimationCurve(new Keyframe[] { new Keyframe(0f, 1.7f), new Keyframe(0.74f, 0f) }));

            ParticleSystemRenderer psr = model.GetComponent<ParticleSystemRenderer>();
            psr.material = materialdata["particleboost"];

            return psr;
        }
        else if (type == "boostcolossal")
        {
            ParticleSystem ps = model.AddComponent<ParticleSystem>();

            ParticleSystem.MainModule mainmod = ps.main;
            mainmod.startSize3D = true;
            mainmod.startSizeX = 4.4f;
            mainmod.startSizeY = 2.2f;
            mainmod.startSizeZ = 2.2f;
            mainmod.duration = 4f;
            mainmod.startLifetimeMultiplier = 0.4f;
            mainmod.startSpeedMultiplier = -30f;
            mainmod.maxParticles = 90;
            mainmod.emitterVelocityMode = ParticleSystemEmitterVelocityMode.Transform;
            mainmod.playOnAwake = true;

            ParticleSystem.ShapeModule shape = ps.shape;
            shape.enabled = false;
            ParticleSystem.EmissionModule emission = ps.emission;
            emission.rateOverTimeMultiplier = 180;
            ParticleSystem.ColorOverLifetimeModule colorov = ps.colorOverLifetime;
            colorov.enabled = true;

            Gradient gradient = new Gradient();
            gradient.alphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 0.6f) };
            gradient.colorKeys = new GradientColorKey[] { new GradientColorKey(new Color32(0, 122, 255, 255), 0f), new GradientColorKey(new Color32(255, 255, 255, 0), 0.6f) };
            colorov.color = new ParticleSystem.MinMaxGradient(gradient);

            ParticleSystem.SizeOverLifetimeModule sizeov = ps.sizeOverLifetime;
            sizeov.enabled = true;
            sizeov.size = new ParticleSystem.MinMaxCurve(1, new AnimationCurve(new Keyframe[] { new Keyframe(0f, 1.7f), new Keyframe(0.74f, 0f) }));

            ParticleSystemRenderer psr = model.GetComponent<ParticleSystemRenderer>();
            psr.material = materialdata["particleboost"];
            // Local alignment orients particles with the object, so the stretched X axis turns
            // with the model rather than facing the camera.
            psr.alignment = ParticleSystemRenderSpace.Local;

            return psr;
        }
        else if (type == "flare")
        {
            ParticleSystem ps = model.AddComponent<ParticleSystem>();

            ParticleSystem.MainModule mainmod = ps.main;
            mainmod.startSize = 30;
            // 10 particles/s with a 1 s lifetime keeps about 10 alive, well under the 20 cap.
            mainmod.startSpeedMultiplier = 20f;
            mainmod.maxParticles = 20;
            mainmod.startLifetime = new ParticleSystem.MinMaxCurve(1f);
            mainmod.startColor = new Color(1f, 0f, 0f, .1f);
            mainmod.emitterVelocityMode = ParticleSystemEmitterVelocityMode.Transform;
            mainmod.playOnAwake = true;

            ParticleSystem.ShapeModule shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 1;
            ParticleSystem.EmissionModule emission = ps.emission;
            emission.rateOverTimeMultiplier = 10;

            ParticleSystemRenderer psr = model.GetComponent<ParticleSystemRenderer>();
            psr.material = materialdata["particleboost"];

            return psr;
        }
        else if (type == "rcs")
        {
            ParticleSystem ps = model.AddComponent<ParticleSystem>();

            ParticleSystem.MainModule mainmod = ps.main;
            mainmod.duration = 0.5f;
            mainmod.startLifetimeMultiplier = 0.15f;
            mainmod.startSpeedMultiplier = 8;
            mainmod.maxParticles = 80;
            mainmod.startSizeMultiplier = 0.4f;
            mainmod.emitterVelocityMode = ParticleSystemEmitterVelocityMode.Transform;
            mainmod.playOnAwake = true;
            mainmod.startColor = new ParticleSystem.MinMaxGradient() { color = new Color(.33f, .33f, .33f, 1) };

            ParticleSystem.ShapeModule shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Box;
            shape.scale = new Vector3(0.1f, 0.1f, 0.1f);

            ParticleSystem.ColorOverLifetimeModule colorov = ps.colorOverLifetime;
            colorov.enabled = true;

            Gradient gradient = new Gradient();
            // Here the fade spans the whole lifetime: alpha and the white colour key go from
            // opaque at 0 to transparent at 1.
            gradient.alphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) };
            gradient.colorKeys = new GradientColorKey[] { new GradientColorKey(new Color32(255, 255, 255, 255), 0f), new GradientColorKey(new Color32(255, 255, 255, 0), 1f) };
            colorov.color = new ParticleSystem.MinMaxGradient(gradient);

            ParticleSystem.EmissionModule emission = ps.emission;
            emission.rateOverTimeMultiplier = 500;

            ParticleSystem.SizeOverLifetimeModule sizeov = ps.sizeOverLifetime;
            sizeov.enabled = true;
            // Particles grow from half size to full size as they age, the opposite of the
            // shrinking boost presets.
            sizeov.size = new ParticleSystem.MinMaxCurve(1, new AnimationCurve(new Keyframe[] { new Keyframe(0f, 0.5f), new Keyframe(1f, 1f) }));

            ParticleSystemRenderer psr = model.GetComponent<ParticleSystemRenderer>();
            psr.material = materialdata["particleboost"];

            return psr;
        }
        else if (type == "pressurize")
        {
            ParticleSystem ps = model.AddComponent<ParticleSystem>();

            ParticleSystem.MainModule mainmod = ps.main;
            mainmod.duration = 4f;
            mainmod.loop = false;
            mainmod.startSpeedMultiplier = 0.1f;
            mainmod.playOnAwake = true;
            mainmod.startLifetime = new ParticleSystem.MinMaxCurve(1f);
            mainmod.startSize3D = true;
            // With 3D start size on, only the X multiplier is changed to 0.05, which makes
            // particles thin on X while Y and Z keep their existing size.
            mainmod.startSizeXMultiplier = 0.05f;
            mainmod.maxParticles = 200;
            mainmod.startColor = new Color(0f, 1f, 1f, 0.5f);

            ParticleSystem.EmissionModule emission = ps.emission;
            emission.rateOverTimeMultiplier = 100;

            ParticleSystem.ShapeModule shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 1;

            ParticleSystem.SizeOverLifetimeModule sizeov = ps.sizeOverLifetime;
            sizeov.enabled = true;
            // Size pops from 0.05 to 1 within the first 5% of lifetime and falls to 0 by 15%, so
            // each particle is visible only for roughly the first 0.15 s of its 1 s life.
            sizeov.size = new ParticleSystem.MinMaxCurve(1, new AnimationCurve(new Keyframe[] { new Keyframe(0f, 0.05f), new Keyframe(0.05f, 1f), new Keyframe(0.15f, 0f) }));

            ParticleSystemRenderer psr = model.GetComponent<ParticleSystemRenderer>();
            psr.material = materialdata["particleboost"];
            psr.alignment = ParticleSystemRenderSpace.Local;

            return psr;
        }
        else if (type == "trail")
        {
            ParticleSystem ps = model.AddComponent<ParticleSystem>();

            ParticleSystem.MainModule mainmod = ps.main;
            mainmod.duration = 5f;
            mainmod.startLifetimeMultiplier = 0.7f;
            mainmod.startSpeedMultiplier = -50f;
            mainmod.maxParticles = 180;
            mainmod.emitterVelocityMode = ParticleSystemEmitterVelocityMode.Transform;
            mainmod.playOnAwake = true;

            ParticleSystem.ShapeModule shape = ps.shape;
            shape.enabled = false;
            ParticleSystem.EmissionModule emission = ps.emission;
            emission.rateOverTimeMultiplier = 180;
            ParticleSystem.ColorOverLifetimeModule colorov = ps.colorOverLifetime;
            colorov.enabled = true;

            Gradient gradient = new Gradient();
            gradient.alphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 0.6f) };
            gradient.colorKeys = new GradientColorKey[] { new GradientColorKey(new Color32(0, 122, 255, 255), 0f), new GradientColorKey(new Color32(255, 255, 255, 0), 0.6f) };
            colorov.color = new ParticleSystem.MinMaxGradient(gradient);

            ParticleSystem.SizeOverLifetimeModule sizeov = ps.sizeOverLifetime;
            sizeov.enabled = true;
            // Size eases from 1 down to 0.3 over the full lifetime instead of vanishing, so the
            // tail end stays faintly visible.
            sizeov.size = new ParticleSystem.MinMaxCurve(1, new AnimationCurve(new Keyframe[] { new Keyframe(0f, 1f), new Keyframe(1f, 0.3f) }));

            ParticleSystemRenderer psr = model.GetComponent<ParticleSystemRenderer>();
            psr.material = materialdata["particleboost"];

            return psr;
        }
        else if (type == "build")
        {
            ParticleSystem ps = model.AddComponent<ParticleSystem>();

            ParticleSystem.MainModule mainmod = ps.main;
            mainmod.duration = .1f;
            mainmod.startLifetimeMultiplier = 0.5f;
            mainmod.startSpeedMultiplier = 2f;
            mainmod.startSizeMultiplier = 0.3f;
            mainmod.maxParticles = 1000;
            mainmod.emitterVelocityMode = ParticleSystemEmitterVelocityMode.Transform;
            mainmod.playOnAwake = true;
            mainmod.loop = false;
            mainmod.startColor = new ParticleSystem.MinMaxGradient() { color = new Color(.14f, .14f, .14f, 1) };

            ParticleSystem.ShapeModule shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = 0.5f;
            // Rotating the circle 90° about X lays it flat in the object's XZ plane, so particles
            // spread sideways and upward along local Y.
            shape.rotation = new Vector3(90, 0, 0);
            ParticleSystem.EmissionModule emission = ps.emission;
            emission.rateOverTimeMultiplier = 2000;

            ParticleSystem.SizeOverLifetimeModule sizeov = ps.sizeOverLifetime;
            sizeov.enabled = true;
            // The last key sits at time 1.5, past the end of normalised lifetime, so particles
            // only reach about two thirds of the way from size 2 towards 0.3.
            sizeov.size = new ParticleSystem.MinMaxCurve(1, new AnimationCurve(new Keyframe[] { new Keyframe(0f, 2f), new Keyframe(1.5f, 0.3f) }));

            ParticleSystemRenderer psr = model.GetComponent<ParticleSystemRenderer>();
            psr.material = materialdata["particleboost"];

            return psr;
        }
        // Reached for any unrecognised preset name, including null.
        return null;
    }
    
    /// <summary>
    /// coldata is either empty, one spec or several specs joined by '^', and each spec adds its own
    /// collider to model. A box spec is "box;sx;sy;sz;cx;cy;cz" and a sphere spec is
    /// "sphere;r;cx;cy;cz". Missing trailing fields fall back to defaults, and unknown shape names
    /// add nothing. For example, "sphere;0.5^box;2;1;1" adds a 0.5-radius sphere and a 2×1×1 box
    /// centred at the origin.
    /// </summary>
    public void addcollidertoobj(GameObject model, string coldata, int blockid)
    {
        if (coldata == null || coldata.Length == 0)
        {
            // A null or empty spec still gets a small 0.1-radius sphere, so every object passed in
            // ends up with at least one collider.
            model.AddComponent<SphereCollider>().radius = 0.1f;
        }
        else if (!coldata.Contains("^"))
        {
            // Without '^' the whole string is one spec, so it is split straight into its fields.
            string[] sdata = coldata.Split(';');
            if (sdata[0] == "box")
            {
                BoxCollider boxcol = model.AddComponent<BoxCollider>();
                // Size needs all three fields, so "box;2;1" has only 3 fields, fails the >3 test
                // and gets Vector3.one. The numeric ids passed to parsevector3 only pick the name
                // printed in its warning.
                boxcol.size = sdata.Length > 3 ? parsevector3(sdata[1], sdata[2], sdata[3], 1727, -1) : Vector3.one;
                // The centre is read only when fields 4–6 all exist; otherwise it stays at the
                // origin.
                boxcol.center = sdata.Length > 6 ? parsevector3(sdata[4], sdata[5], sdata[6], 1728, -1) : new Vector3();
            }
            else if (sdata[0] == "sphere")
            {
                SphereCollider spherecol = model.AddComponent<SphereCollider>();
                // Unlike the vector fields, the radius uses float.Parse, so non-numeric text here
                // throws instead of warning. A bare "sphere" gets radius 0.5.
                spherecol.radius = sdata.Length > 1 ? float.Parse(sdata[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture) : 0.5f;
                spherecol.center = sdata.Length > 4 ? parsevector3(sdata[2], sdata[3], sdata[4], 1733, -1) : new Vector3();
            }
        }
        else
        {
            // The multi-spec branch repeats the single-spec parsing for each '^'-separated part.
            // An empty part yields "" as its first field and is skipped.
            string[] coldatafs = coldata.Split('^');
            for (int k = 0; k < coldatafs.Length; k++)
            {
                string[] sdata = coldatafs[k].Split(';');

                if (sdata[0] == "box")
                {
                    BoxCollider boxcol = model.AddComponent<BoxCollider>();
                    boxcol.size = sdata.Length > 3 ? parsevector3(sdata[1], sdata[2], sdata[3], 1741, -1) : Vector3.one;
                    boxcol.center = sdata.Length > 6 ? parsevector3(sdata[4], sdata[5], sdata[6], 1742, -1) : new Vector3();
                }
                else if (sdata[0] == "sphere")
                {
                    SphereCollider spherecol = model.AddComponent<SphereCollider>();
                    spherecol.radius = sdata.Length > 1 ? float.Parse(sdata[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture) : 0.5f;
                    spherecol.center = sdata.Length > 4 ? parsevector3(sdata[2], sdata[3], sdata[4], 1747, -1) : new Vector3();
                }
            }
        }
    }

    /// <summary>
    /// Returns rich-text lines, each beginning with "\n", summarising a block's weapon stats and
    /// its properties string. An unknown id or an empty properties string returns "" before
    /// anything is built, which also suppresses the weapon section.
    /// </summary>
    public string getblockpropertiesformatted(int blockid)
    {
        if (!blockiddata.ContainsKey(blockid))
        {
            return "";
        }
        Data_Block blockdata = blockiddata[blockid];

        string blockprops = blockiddata[blockid].properties;
        if (blockprops == null || blockprops.Length < 1)
        {
            return "";
        }
        // Each entry has the form key=value or key=name=amount. Missing '=' parts throw when
        // indexed, and non-integer values make long.Parse throw.
        string[] properties = blockprops.Split(';');
        string data = "";

        if (blockdata.blockweapondata != null)
        {
            Data_Block_Weapdata weapon = blockdata.blockweapondata;
            // Rate of fire is the reciprocal of reload time; for example, a reloadtime of 0.25
            // shows as 4/s.
            data += "\n<b>Firerate:</b>" + (1 / weapon.reloadtime).ToString() + "/s";
            // Ammo and damage lines appear only when the ammo item carries a projectile, so
            // non-projectile weapons show only rate, spread and range.
            if (weapon._ammoitem != null && weapon._ammoitem.projectile != null)
            {
                Data_Item_Projectile projectile = weapon._ammoitem.projectile;
                data += "\n<b>Ammo:</b> " + weapon.ammopershot.ToString() + "x " + weapon._ammoitem.name;
                // Each damage type is the projectile's base value scaled by the weapon multiplier
                // and rounded; for example, dmghull 10 × 1.5 shows as H:15.
                data += "\n<b>Dmg:</b>H:" + Mathf.RoundToInt(projectile.dmghull * weapon.dmgmulty).ToString() + ", C:" + Mathf.RoundToInt(projectile.dmgcomp * weapon.dmgmulty).ToString() + ", A:" + Mathf.RoundToInt(projectile.dmgaste * weapon.dmgmulty).ToString() + ", S:" + Mathf.RoundToInt(projectile.dmgshileds * weapon.dmgmulty).ToString();
            }
            // spread is multiplied by 3.6 for display, so 10 shows as 36°.
            data += "\n<b>Spread:</b>" + (weapon.spread * 3.6f).ToString() + "°";
            // maxrange is scaled by 0.001 and labelled km, so 2500 shows as 2.5 km.
            data += "\n<b>Range:</b>" + (weapon.maxrange * 0.001f).ToString() + " km";
        }

        for (int i = 0; i < properties.Length; i++)
        {
            // Keys are tested in order, with "thrust" matched exactly before the "thrustrot"
            // prefix test. Keys matching nothing are silently ignored.
            string[] property = properties[i].Split('=');
            if (property[0] == "store")
            {
                // For store, cons and gen, field 1 is the unit or resource name and field 2 the
                // amount, compressed by the shared formatter. The cons and gen tests are prefix
                // matches, so any key starting with them is accepted.
                data += "\n<b>Stores:</b>" + Utils.formatvalueunitcompress(long.Parse(property[2])) + " " + property[1];
            }
            else if (property[0].StartsWith("cons"))
            {
                data += "\n<b>Cons.:</b>" + Utils.formatvalueunitcompress(long.Parse(property[2])) + " " + property[1];
            }
            else if (property[0].StartsWith("gen"))
            {
                data += "\n<b>Gen.:</b>" + Utils.formatvalueunitcompress(long.Parse(property[2])) + " " + property[1];
            }
            else if (property[0] == "thrust")
            {
                // Thrust values are stored scaled by 1000, so "thrust=2500" shows as 2.5 m/ss.
                data += "\n<b>Thrust</b>:" + (long.Parse(property[1]) / 1000f) + " m/ss";
            }
            else if (property[0].StartsWith("thrustrot"))
            {
                data += "\n<b>Rot.:</b>" + (long.Parse(property[1]) / 1000f) + " rot/ss";
            }
            else if (property[0] == "boost")
            {
                // Boost shows field 3 as the magnitude and field 1 in parentheses, and field 2 is
                // not displayed.
                data += "\n<b>Boost:</b>" + Utils.formatvalueunitcompress(long.Parse(property[3])) + "m/ss(" + property[1] + ")";
            }
            else if (property[0] == "weapdmgmulty")
            {
                // Stored as hundredths, so 150 shows as a 1.5 multiplier; bleed chance and speed
                // multi below use the same /100 scaling.
                data += "\n<b>Damage multi:</b>" + (long.Parse(property[1]) / 100f);
            }
            else if (property[0] == "weapspread")
            {
                data += "\n<b>Spread:</b>" + (long.Parse(property[1]) / 1000f) + "°";
            }
            else if (property[0] == "weapdmgchance")
            {
                data += "\n<b>Bleed damage chance:</b>" + (long.Parse(property[1]) / 100f);
            }
            else if (property[0] == "weapdmgspeed")
            {
                data += "\n<b>Speed multi:</b>" + (long.Parse(property[1]) / 100f);
            }
            else if (property[0] == "weapreloadtime")
            {
                // Rate of fire here is 400 divided by the stored value; for example, 200 gives 2.
                // Because the division is in float, a stored 0 shows Infinity instead of throwing.
                data += "\n<b>Firerate:</b>" + (1 / (long.Parse(property[1]) / 400f));
            }
            else if (property[0] == "sensorrangeshipstate")
            {
                data += "\n<b>Sensor range:</b>" + Utils.formatvalueunitcompress(long.Parse(property[1]));
            }
            else if (property[0] == "shield")
            {
                data += "\n<b>Shield:</b>" + Utils.formatvalueunitcompress(long.Parse(property[1]));
            }
        }
        return data;
    }

    /// <summary>
    /// Parses OBJ-style text in two passes: the first counts v, vt and vn lines to size the source
    /// arrays, and the second fills them and expands faces. Each face corner becomes its own output
    /// vertex with its own UV and normal, so vertices are never shared between faces. objname is
    /// used only in warning messages.
    /// </summary>
    private Mesh loadmeshes(string data, string objname)
    {
        string[] lines = data.Split('\n');

        List<Vector3> verts = new List<Vector3>();
        List<Vector2> uv = new List<Vector2>();
        List<Vector3> normals = new List<Vector3>();
        List<int> trin = new List<int>();

        string[] split = new string[0];
        List<int> newtriarray = null;
        string[] datspl = new string[0];

        int index = 0;

        int vertcount = 0;
        int uvcount = 0;
        int normalcount = 0;

        int vertcounter = 0;
        int uvcounter = 0;
        int normalcounter = 0;

        float[] floatsparser = new float[4];
        int[] intparser = new int[4];

        for (int i = 0; i < lines.Length; i++)
        {
            // Lines are trimmed and double spaces collapsed here, and the second pass reuses these
            // modified lines.
            lines[i] = lines[i].Trim().Replace("  ", " ");
            if (lines[i].StartsWith("v "))
            {
                vertcount++;
            }
            else if (lines[i].StartsWith("vt "))
            {
                uvcount++;
            }
            else if (lines[i].StartsWith("vn "))
            {
                normalcount++;
            }
        }

        Vector3[] overts = new Vector3[vertcount];
        Vector2[] ouvs = new Vector2[uvcount];
        Vector3[] onormals = new Vector3[normalcount];

        for (int i = 0; i < lines.Length; i++)
        {
            // Comment lines are skipped in the parse pass; they cannot start with "v ", so they
            // never affect the counts either.
            if (!lines[i].StartsWith("#"))
            {
                lines[i] = lines[i].Trim();
                split = lines[i].Split(' ');
                if (split[0] == "vt")
                {
                    // Only the U and V fields are read, into slots 1–2. Slot 0 stays unused so
                    // slot numbers match token positions.
                    for (int j = 1; j < 3; j++)
                    {
                        // TryParse leaves 0 in the slot on failure, so a bad number becomes 0
                        // after the warning instead of aborting the mesh.
                        if (!float.TryParse(split[j], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out floatsparser[j]))
                        {
                            Debug.LogWarning("Unable to parse float: [" + split[j] + "] line:" + i.ToString() + " mesh:" + objname + " info:uv");
                        }
                    }
                    ouvs[uvcounter] = new Vector2(floatsparser[1], floatsparser[2]);
                    uvcounter++;
                }
                else if (split[0] == "v")
                {
                    for (int j = 1; j < 4; j++)
                    {
                        if (!float.TryParse(split[j], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out floatsparser[j]))
                        {
                            Debug.LogWarning("Unable to parse float: [" + split[j] + "] line:" + i.ToString() + " mesh:" + objname + " info:vertice");
                        }
                    }
                    // Negating Z mirrors positions from OBJ's right-handed space into Unity's
                    // left-handed space. Normals get the same flip, and the face winding is
                    // reversed below to match.
                    overts[vertcounter] = new Vector3(floatsparser[1], floatsparser[2], -floatsparser[3]);
                    vertcounter++;
                }
                else if (split[0] == "vn")
                {
                    for (int j = 1; j < 4; j++)
                    {
                        if (!float.TryParse(split[j], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out floatsparser[j]))
                        {
                            Debug.LogWarning("Unable to parse float: [" + split[j] + "] line:" + i.ToString() + " mesh:" + objname + " info:normal");
                        }
                    }
                    onormals[normalcounter] = new Vector3(floatsparser[1], floatsparser[2], -floatsparser[3]);
                    normalcounter++;
                }
                else if (split[0] == "f")
                {
                    // Collects the new output indices for this face's corners so they can be
                    // triangulated once all corners are read.
                    newtriarray = new List<int>();
                    for (int j = 1; j < split.Length; j++)
                    {
                        // A corner is "v", "v/vt", "v//vn" or "v/vt/vn", with 1-based indices into
                        // the arrays filled above.
                        datspl = split[j].Split('/');

                        for (int f = 0; f < 3 && f < datspl.Length; f++)
                        {
                            // An empty UV field in "v//vn" fails here and logs a warning, but the
                            // length check below still substitutes a zero UV. intparser keeps
                            // values from the previous corner for any field this corner lacks.
                            if (!int.TryParse(datspl[f], out intparser[f]))
                            {
                                Debug.LogWarning("Unable to parse int: [" + datspl[f] + "] line:" + i.ToString() + " mesh:" + objname + " info:face");
                            }
                        }

                        newtriarray.Add(index);
                        // The -1 converts OBJ's 1-based index; indices beyond the counted lines
                        // throw IndexOutOfRange.
                        verts.Add(overts[intparser[0] - 1]);
                        uv.Add(datspl.Length > 1 && datspl[1].Length > 0 ? ouvs[intparser[1] - 1] : new Vector2());
                        normals.Add(datspl.Length > 2 ? onormals[intparser[2] - 1] : new Vector3());
                        index++;
                    }

                    // The corner count is the number of tokens after "f". Faces with n corners
                    // become n-2 triangles fanned from the first corner.
                    int triarraylenght = split.Length - 1;
                    for (int j = 1; j < triarraylenght - 1; j++)
                    {
                        // Each triangle is written as (0, j+1, j), reversing the file's winding to
                        // make up for the Z mirror. For example, quad corners a,b,c,d give (a,c,b)
                        // and (a,d,c).
                        trin.Add(newtriarray[0]);
                        trin.Add(newtriarray[j + 1]);
                        trin.Add(newtriarray[j]);
                    }
                }
            }
        }
        Mesh mesh = new Mesh
        {
            vertices = verts.ToArray(),
            uv = uv.ToArray(),
            triangles = trin.ToArray()
        };
        mesh.RecalculateBounds();
        // File normals are used only when there are more than 3 vn lines. Otherwise Unity computes
        // them from the triangles, which also covers corners whose normal defaulted to zero.
        if (normalcount > 3)
        {
            mesh.normals = normals.ToArray();
        }
        else
        {
            mesh.RecalculateNormals();
        }
        return mesh;
    }

    /// <summary>
    /// Parses three invariant-culture floats. On any failure it logs one warning naming
    /// CONSTS.parseerrornames[errid] plus errdata and the raw strings, and still returns a vector.
    /// Because || short-circuits, parsing stops at the first bad component and everything after it
    /// stays 0: ("1","x","3") yields (1,0,0). errid must be a valid index into that table, or
    /// building the warning throws.
    /// </summary>
    public Vector3 parsevector3(string x, string y, string z, int errid = 0, int errdata = 0)
    {
        float px = 0, py = 0, pz = 0;
        if (!float.TryParse(x, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out px) || !float.TryParse(y, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out py) || !float.TryParse(z, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out pz))
        {
            Debug.LogWarning("Error parsing Vector3: " + CONSTS.parseerrornames[errid] + " " + errdata + "[" + x + "][" + y + "][" + z + "]");
        }
        return new Vector3(px, py, pz);
    }

    /// <summary>
    /// type selects a preset from defaultappsettings and must be a valid index. Each graphics and
    /// preset value is applied through its own setting method, in the order shown.
    /// </summary>
    public void setdefaultsettings(int type)
    {
        settinggra1(defaultappsettings[type].g1);
        settinggra2(defaultappsettings[type].g2);
        settinggra3(defaultappsettings[type].g3);
        settinggra4(defaultappsettings[type].g4);
        settinggra5(defaultappsettings[type].g5);
        settinggra6(defaultappsettings[type].g6);
        settinggra7(defaultappsettings[type].g7);
        settinggra8(defaultappsettings[type].g8);
        settinggra9(defaultappsettings[type].g9);
        settinggra10(defaultappsettings[type].g10);
        settinggra11(defaultappsettings[type].g11);
        settinggra12(defaultappsettings[type].g12);
        settingpre5(defaultappsettings[type].p5);
        // On Android, bloom, ambient occlusion and starlight are forced to 0 whatever the preset
        // holds.
        if (Application.platform == RuntimePlatform.Android)
        {
            setting_graphics_bloom(0);
            setting_graphics_ambientalocclusion(0);
            setting_graphics_starlight(0);
        }
        else
        {
            setting_graphics_bloom(defaultappsettings[type].graphics_bloom);
            setting_graphics_ambientalocclusion(defaultappsettings[type].graphics_ambientalocclusion);
            setting_graphics_starlight(defaultappsettings[type].graphics_starlight);
        }
        // The apply button is made visible after the values are set.
        refs.menu.buttonapply.SetActive(true);
    }
}
