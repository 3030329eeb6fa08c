#!/usr/bin/env bash
# The private lab network of the stand-in cameras: a network namespace "iqlab" with a veth pair,
# iqlan0 (this machine, 10.77.0.1/24) and iqcam0 (the cameras of the local segment 10.77.0.0/24),
# and the cameras of the network behind it (10.78.0.0/24) on the namespace's loopback, routed
# through iqlan0. There is no route out of it, so a camera's address answers and a free one
# does not, and nothing the program sends leaves the machine. Needs root.
#
#   lab.sh net                      creates the namespace afresh (no cameras)
#   lab.sh start                    net, a fresh camera state from cameras.seed, and the camera
#                                   simulator running inside the namespace
#   lab.sh sync <address...>        gives the namespace exactly these camera addresses (the
#                                   simulator runs it with the cameras' addresses when one changes)
#   lab.sh run <command...>         runs a command inside the namespace with the lab's settings
#   lab.sh stop                     stops the simulator and removes the namespace
set -euo pipefail

NS=iqlab
HERE=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
ROOT=$(dirname "$HERE")
BUILD=${IQLAB_BUILD:-$ROOT/build}
RUNDIR=${IQLAB_RUNDIR:-/tmp/iqlab}
STATE=${IQLAB_STATE:-$RUNDIR/state}

in_ns() { ip netns exec "$NS" "$@"; }

stop() {
    if [ -f "$RUNDIR/simulator.pid" ]; then
        kill "$(cat "$RUNDIR/simulator.pid")" 2>/dev/null || true
        rm -f "$RUNDIR/simulator.pid"
    fi
    ip netns pids "$NS" 2>/dev/null | xargs -r kill 2>/dev/null || true
    ip netns del "$NS" 2>/dev/null || true
}

net() {
    stop
    ip netns add "$NS"
    in_ns ip link set lo up
    in_ns ip link add iqlan0 type veth peer name iqcam0
    in_ns ip addr add 10.77.0.1/24 dev iqlan0
    in_ns ip link set iqlan0 up
    in_ns ip link set iqcam0 up
    in_ns ip route add 10.78.0.0/24 dev iqlan0
}

sync_addresses() {
    local want=() have addr
    for addr in "$@"; do
        [ "$addr" != 0.0.0.0 ] && want+=("$addr")
    done
    # Drop the addresses no camera holds any more.
    for dev in iqcam0 lo; do
        for have in $(in_ns ip -4 -o addr show dev "$dev" | awk '{print $4}' | cut -d/ -f1); do
            case "$have" in 10.77.*|10.78.*) ;; *) continue ;; esac
            [[ " ${want[*]-} " == *" $have "* ]] || in_ns ip addr del "$have/$([ "$dev" = lo ] && echo 32 || echo 24)" dev "$dev" 2>/dev/null || true
        done
    done
    for addr in "${want[@]}"; do
        case "$addr" in
            10.77.0.1) ;;
            10.77.0.*) in_ns ip addr add "$addr/24" dev iqcam0 2>/dev/null || true ;;
            *) in_ns ip addr add "$addr/32" dev lo 2>/dev/null || true ;;
        esac
    done
}

run() {
    in_ns env IQLAB_STATE="$STATE" LD_LIBRARY_PATH="$BUILD/IQmanager${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" "$@"
}

case "${1:-}" in
    net) net ;;
    start)
        net
        mkdir -p "$RUNDIR"
        in_ns env IQLAB_STATE="$STATE" mono "$BUILD/CameraSimulator/CameraSimulator.exe" "$STATE" \
            --seed "$HERE/cameras.seed" --sync "$HERE/lab.sh" > "$RUNDIR/simulator.log" 2>&1 &
        echo $! > "$RUNDIR/simulator.pid"
        for _ in $(seq 1 50); do grep -q serving "$RUNDIR/simulator.log" 2>/dev/null && break; sleep 0.2; done
        cat "$RUNDIR/simulator.log"
        ;;
    sync) shift; sync_addresses "$@" ;;
    run) shift; run "$@" ;;
    stop) stop ;;
    *) sed -n '2,16p' "$0"; exit 2 ;;
esac
