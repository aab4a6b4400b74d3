/*
 * Spawns short-lived UI popups for the player: damage numbers placed at an impact's screen
 * position or pinned to the screen edge when off screen, mouse-anchored text messages, titles, and
 * a fading hitmarker. Text popups share lastpopuptextstamp with the delaypopuptext coroutine, so
 * messages arriving within 0.3 s of the last one wait in taskpopup and are shown one at a time.
 * counterhitmarker serves as both the hitmarker's alpha and its running flag. Each popup is a
 * clone of a template under the template's parent, destroyed after a fixed time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Steamworks;
using UnityEngine.Events;
using System;
using UnityEngine.Rendering.PostProcessing;

public partial class PLAYER_Control : MonoBehaviour {

    public void popupdamage(Vector3 impact, Color col, bool plusminus, int dmg) {
        // Returns with no popup when appsettings.p5 is 1.
        if (datactrl.appsettings.p5 == 1) {
            return;
        }
        if ((impact - transf.position).magnitude > 10000) {
            return;
        }
        Vector3 pos = refs.pl.camera2.WorldToScreenPoint(impact);
        // Converts to a 1366x768 reference space, e.g. x 960 on a 1920-wide screen becomes 960 /
        // 1.4055 ≈ 683, the reference center.
        pos.x /= Screen.width / 1366f;
        pos.y /= Screen.height / 768f;
        //off screen?
        bool flag = true;
        Vector3 center = new Vector3(683, 384, 0);
        pos -= center;
        // Negative z means the point is behind the camera, so its offset is mirrored and it is
        // forced to edge placement.
        if (pos.z < 0) {
            pos *= -1;
            flag = false;
        }
        // Dividing both axes by the same ratio keeps the direction while pulling the point in,
        // e.g. pos.x 5464 gives 2 and halves both coordinates.
        float screenx = Mathf.Abs(pos.x / 1366 / 2);
        if (screenx > 1.2f) {
            pos.x /= screenx;
            pos.y /= screenx;
        }
        screenx = Mathf.Abs(pos.y / 768 / 2);
        if (screenx > 1.2f) {
            pos.x /= screenx;
            pos.y /= screenx;
        }
        float slope = pos.x / pos.y;
        pos.y += 50f;
        // True when |slope| exceeds 1366/768: slope 2 gives false ^ true, slope 0 gives true ^
        // true = false.
        bool topleft = slope < 1366f / 768f ^ slope > -1366f / 768f;
        bool topr = pos.y > 0;
        bool leftr = pos.x > 0;
        if (flag) {
            // On-screen points within 32 units of an edge (44 at the top) also get edge placement.
            if (pos.x > center.x - 32 || pos.x < -center.x + 32) {
                flag = false;
            }
            if (pos.y > center.y - 32 - 12 || pos.y < -center.y + 32) {
                flag = false;
            }
        }
        if (!flag) {
            if (topleft && topr) {
                pos.x = center.y * slope;
            } else if (leftr && !topleft) {
                pos.y = center.x / slope;
            } else if (topleft && !topr) {
                pos.x = -center.y * slope;
            } else if (!leftr && !topleft) {
                pos.y = -center.x / slope;
            }
            // Keeps the popup at least 32 units inside the reference frame, 44 at the top.
            pos.x = Mathf.Clamp(pos.x, -center.x + 32, center.x - 32);
            pos.y = Mathf.Clamp(pos.y, -center.y + 32, center.y - 32 - 12);
        }
        // Adding and subtracting the center cancel, so the net change is a random jitter of
        // -20..19 in x and -10..9 in y.
        pos += center + new Vector3(UnityEngine.Random.Range(-20, 20), UnityEngine.Random.Range(-10, 10), 0) - new Vector3(683, 384, 0);
        int size = 20;
        // E.g. dmg 50 gives 40, 6 gives 25, 5 stays 20.
        if (dmg > 89) {
            size = 50;
        } else {
            if (dmg > 45) {
                size = 40;
            } else if (dmg > 19) {
                size = 30;
            } else if (dmg > 5) {
                size = 25;
            }
        }
        GameObject spawn = Instantiate(refs.vfx.damagepopup, refs.vfx.damagepopup.transform.parent) as GameObject;
        spawn.SetActive(true);
        Text txt = spawn.transform.GetChild(0).GetComponent<Text>();
        spawn.GetComponent<RectTransform>().anchoredPosition = pos;
        // Negation flips the shown sign: input -10 shows "+10", input 10 shows "-10".
        if (plusminus) { dmg *= -1; }
        txt.text = ((plusminus) ? ((dmg > 0) ? "+" : "") : "") + dmg;
        txt.color = col;
        txt.fontSize = size;
        Destroy(spawn, 1.1f);
    }

    public void popuptext(string text, int offset) {
        popuptext(text, false, 4.5f, offset);
    }

    public void popuptext(string text) {
        popuptext(text, false, 4.5f, 0);
    }

    public void popuptext(string text, bool leftalign, float time, int offset) {
        // Text requested within 0.3 s of the last shown popup is queued; a matching text is
        // dropped only once more than two are waiting.
        if (Time.realtimeSinceStartup - lastpopuptextstamp < 0.3f) {
            if (taskpopup.Count > 2) {
                foreach (PopUpTextTask item in taskpopup) {
                    if (text == item.text) {
                        return;//duplicate
                    }
                }
            }
            taskpopup.Enqueue(new PopUpTextTask {
                leftalign = leftalign,
                offset = offset,
                text = text,
                time = time
            });
            // Only the enqueue that finds the queue empty starts the coroutine, so one coroutine
            // drains it.
            if (taskpopup.Count == 1) {
                StartCoroutine(delaypopuptext());
            }
            return;
        }

        _popuptext(text, leftalign, time, offset);
    }

    void _popuptext(string text, bool leftalign, float time, int offset) {
        lastpopuptextstamp = Time.realtimeSinceStartup;
        GameObject spawn = Instantiate(refs.vfx.textpopup, refs.vfx.textpopup.transform.parent) as GameObject;
        spawn.SetActive(true);
        // Placed at the mouse, clamped to 10–90% of width and from 10 px to 90% of height.
        spawn.transform.position = new Vector3(Mathf.Clamp(Input.mousePosition.x, Screen.width * 0.1f, Screen.width * 0.9f), Mathf.Clamp(Input.mousePosition.y + offset, 10, Screen.height * 0.9f), 0);
        Text txt = spawn.transform.GetChild(0).GetComponent<Text>();
        if (leftalign) {
            txt.alignment = TextAnchor.MiddleLeft;
        }
        txt.text = text;
        Destroy(spawn, time);
    }

    IEnumerator delaypopuptext() {
        WaitForSeconds wait = new WaitForSeconds(0.1f);
        while (taskpopup.Count > 0) {
            // _popuptext refreshes the stamp, so queued messages appear at least 0.3 s apart,
            // polled every 0.1 s.
            if (Time.realtimeSinceStartup - lastpopuptextstamp > 0.3f) {
                PopUpTextTask task = taskpopup.Dequeue();
                _popuptext(task.text, task.leftalign, task.time, task.offset);
            } else {
                yield return wait;
            }
        }
    }

    public void popuptitle(string text) {
        GameObject spawn = Instantiate(refs.vfx.titlepopup, refs.vfx.titlepopup.transform.parent) as GameObject;
        spawn.SetActive(true);
        // Index 1 puts the title directly after the parent's first child in draw order.
        spawn.transform.SetSiblingIndex(1);
        spawn.GetComponent<Text>().text = text;
        Destroy(spawn, 4.5f);
    }

    public void hitmark() {
        gamectrl.audiomanager("hitmarker");
        StartCoroutine(delayhitmarker());
    }

    IEnumerator delayhitmarker() {
        // A fade already in progress is reset to full alpha rather than starting a second loop; -1
        // after a finished fade lets the next call start anew.
        if (counterhitmarker > 0) {
            counterhitmarker = 1;
            yield break;
        }
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        counterhitmarker = 1;
        while (counterhitmarker > 0) {
            // Alpha falls from 1 to 0 over about one second of frame time.
            counterhitmarker -= Time.deltaTime;
            refs.ui.hitmarker.color = new Color {
                r = 1,
                g = 1,
                b = 1,
                a = counterhitmarker
            };
            yield return wait;
        }
        counterhitmarker = -1f;
        refs.ui.hitmarker.color = new Color {
            a = 0
        };
    }

}
